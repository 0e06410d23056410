/*
 * Exception that carries a SocketError code; its text template inserts that code, with a second
 * description keyed by language id vn.
 */
using System;
using System.Net.Sockets;


using Teltania;
using Teltania.Exceptions;
namespace Teltania.Net
{
    namespace Sockets
    {
        [TextDescription(Text = "Socket error: {SocketError}")]
        [TextDescription(Text = "Lỗi socket: {SocketError}", LanguageId = "vn")]
        public class SocketErrorException : ExceptionBase
        {
            private SocketError _SocketError;

            public SocketErrorException()
                : base()
            {
            }

            public SocketErrorException(SocketError error)
                : this()
            {
                this._SocketError = error;
            }

            /// <summary>
            /// This constructor leaves SocketError at the enum's default value,
            /// SocketError.Success, until the property is set.
            /// </summary>
            public SocketErrorException(Exception innerException)
                : base(innerException)
            {
            }

            public SocketError SocketError
            {
                get { return _SocketError; }
                set { _SocketError = value; }
            }

            [System.Diagnostics.DebuggerHidden]
            public static void Publish(SocketError error)
            {
                // Built with the parameterless constructor and the property set afterwards, then
                // handed to the inherited Process method instead of being thrown here.
                SocketErrorException ex = new SocketErrorException();
                ex.SocketError = error;
                ex.Process();
            }
        }
    }
}
