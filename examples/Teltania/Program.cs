/*
 * Main starts the server, connects a client, sends two lines and waits for each echo, then closes.
 * Both sides push the same decoder and encoder, so their handlers see and send strings. Transport
 * callbacks arrive on other threads and hand their results to Main through the wait events, and
 * each wait gives up after 5000 ms.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using Teltania.Net;
using Teltania.Net.Sockets.Tcp;
using Teltania.Protocol;

namespace Teltania.Example
{
    /// <summary>
    /// Echo over loopback: a server built on SimpleServerBase with a TcpListener answers each line a
    /// TcpConnector client sends. Usage: Teltania.Example.exe [port]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Received bytes become text.
        /// </summary>
        private class TextDecoder : IMessageTransformer
        {
            public object Transform(IChannel channel, object message)
            {
                // Each received buffer is decoded on its own, with no framing, using only its
                // Count bytes from Offset.
                IBinaryBufferMessage bytes = (IBinaryBufferMessage)message;
                return Encoding.UTF8.GetString(bytes.Buffer, bytes.Offset, bytes.Count);
            }
        }

        /// <summary>
        /// Text to send becomes a Message, which the transmitter takes as IBinaryBufferMessage.
        /// </summary>
        private class TextEncoder : IMessageTransformer
        {
            public object Transform(IChannel channel, object message)
            {
                Message bytes = new Message();
                bytes.Writer.WriteBytes(Encoding.UTF8.GetBytes((string)message));
                return bytes;
            }
        }

        private class EchoServer : SimpleServerBase
        {
            private TcpListener mListener = new TcpListener();

            public EchoServer(int port)
            {
                ((IListener)mListener).Host = this;
                // Bound to loopback only, so only this machine can connect.
                mListener.ListenOnEndpoint = new IPEndPoint(IPAddress.Loopback, port);
                IncomingTransformers.Push(new TextDecoder());
                OutgoingTransformers.Push(new TextEncoder());
            }

            protected override IListener OnGetListener()
            {
                return mListener;
            }

            protected override void OnMessageReceived(IChannel channel, object message)
            {
                // The reply goes back through the outgoing stack, so "echo: hello" is encoded by
                // TextEncoder.
                channel.Send("echo: " + message);
            }
        }

        private class EchoClient : SimpleCommunicatorBase
        {
            public TcpConnector Connector = new TcpConnector();
            public IChannel Channel;
            /// <summary>
            /// Auto-reset means each WaitOne consumes one answer, so every line waits for its own
            /// echo; Connected, being manual, stays set.
            /// </summary>
            public AutoResetEvent Answered = new AutoResetEvent(false);
            public ManualResetEvent Connected = new ManualResetEvent(false);

            public EchoClient(int port)
            {
                ((IConnector)Connector).Host = this;
                Connector.ConnectToEndpoint = new IPEndPoint(IPAddress.Loopback, port);
                IncomingTransformers.Push(new TextDecoder());
                OutgoingTransformers.Push(new TextEncoder());
            }

            protected override void OnChannelConnected(IChannel channel)
            {
                // Channel is assigned before the event is set, so Main can read it once its wait
                // returns.
                Channel = channel;
                Connected.Set();
            }

            protected override void OnMessageReceived(IChannel channel, object message)
            {
                Console.WriteLine("client got: {0}", message);
                Answered.Set();
            }
        }

        public static int Main(string[] args)
        {
            // int.Parse throws if the argument is not a number.
            int port = args.Length > 0 ? int.Parse(args[0]) : 47900;
            EchoServer server = new EchoServer(port);
            ManualResetEvent started = new ManualResetEvent(false);
            Exception failure = null;
            // failure is written before the event is set, so Main sees it once its wait ends.
            server.Start((sender, error) => { failure = error; started.Set(); });
            // The wait's result is not checked: if no callback comes within 5000 ms, failure stays
            // null and Main goes on.
            started.WaitOne(5000);
            if (failure != null)
            {
                Console.WriteLine("server failed: {0}", failure.Message);
                return 1;
            }
            Console.WriteLine("server listening on 127.0.0.1:{0}", port);

            EchoClient client = new EchoClient(port);
            ((IConnector)client.Connector).Connect();
            // A failed connect reaches no hook in SimpleCommunicatorBase, so it shows up here only
            // as the timeout.
            if (!client.Connected.WaitOne(5000))
                return 1;
            foreach (string line in new[] { "hello", "teltania" })
            {
                // Send returns at once; the echo arrives on another thread and signals Answered.
                client.Channel.Send(line);
                if (!client.Answered.WaitOne(5000))
                    return 1;
            }

            client.Channel.Close();
            // Main returns 0 without waiting for the stop callback, so "server stopped" may not be
            // printed.
            server.Stop((sender, error) => Console.WriteLine("server stopped"));
            return 0;
        }
    }
}
