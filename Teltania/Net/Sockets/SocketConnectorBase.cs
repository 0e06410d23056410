/*
 * Adapts a single lazily created socket client to the connector, disconnector and transmitter
 * roles. Connect builds the client on first use, subscribes its four completion events once, and
 * starts the connection with the shared settings. Each event is forwarded to the connector host
 * together with the channel the host created when the connection succeeded. Sending accepts only
 * binary buffer messages and request operations are not supported. Subclasses choose the concrete
 * client and which transmit modes are reported.
 */
using System;
using System.Net;
using System.Net.Sockets;


using Teltania.Exceptions;
using Teltania.IO;
using Teltania.Protocol;

namespace Teltania.Net
{
    namespace Sockets
    {
        public abstract class SocketConnectorBase : IConnector, IDisconnector, ITransmitter
        {
            /// <summary>
            /// Created by BuildConnection only while null and never reset, so its event
            /// subscriptions are made once for the connector's lifetime.
            /// </summary>
            private ISocketClient _Connection;
            /// <summary>
            /// Set only by a successful connect; until then the forwarded send, receive and
            /// disconnect notifications carry a null channel.
            /// </summary>
            private IChannel _Channel;
            private IConnectorHost _Host;
            /// <summary>
            /// Passed to the client on every Connect. The Hostname, Port and endpoint properties
            /// below read and write this object, so replacing Settings also changes what they
            /// return.
            /// </summary>
            private SocketClientSettings _ClientSettings = new SocketClientSettings();

            protected abstract ISocketClient OnCreateClient();

            public string Hostname
            {
                get { return _ClientSettings.Hostname; }
                set { _ClientSettings.Hostname = value; }
            }

            public Int32 Port
            {
                get { return _ClientSettings.Port; }
                set { _ClientSettings.Port = value; }
            }

            public AddressFamily AddressFamily
            {
                get { return _ClientSettings.AddressFamily; }
                set { _ClientSettings.AddressFamily = value; }
            }

            public EndPoint ConnectToEndpoint
            {
                get { return _ClientSettings.ConnectToEndpoint; }
                set { _ClientSettings.ConnectToEndpoint = value; }
            }

            public EndPoint BindToEndpoint
            {
                get { return _ClientSettings.BindToEndpoint; }
                set { _ClientSettings.BindToEndpoint = value; }
            }

            public SocketClientSettings Settings
            {
                get { return _ClientSettings; }
                set { _ClientSettings = value; }
            }

            private void BuildConnection()
            {
                // A host is required before any client exists, because every forwarded event calls
                // into it.
                if (this._Host == null)
                {
                    throw new Exception(NetExceptionMessages.CantRunTaskWithoutConnectorHost);
                }

                if (_Connection == null)
                {
                    this._Connection = OnCreateClient();
                    _Connection.ConnectCompleted += ConnectCompleted;
                    _Connection.DisconnectCompleted += DisconnectCompleted;
                    _Connection.MessageReceived += MessageReceived;
                    _Connection.MessageSendCompleted += MessageSendCompleted;
                }
            }

            private void MessageSendCompleted(object sender, object context, Exception error)
            {
                _Host.MessageSendCompleted(this, this._Channel, context, error);
            }

            /// <summary>
            /// The error argument is not passed on; the host receives only the channel and the
            /// context.
            /// </summary>
            private void MessageReceived(object sender, object context, Exception error)
            {
                _Host.MessageReceived(this, this._Channel, context);
            }

            private void DisconnectCompleted(object sender, Exception error)
            {
                this._Host.DisconnectCompleted(this, this._Channel, error);
            }

            private void ConnectCompleted(object sender, Exception error)
            {
                if (error == null)
                {
                    // The host creates the channel, receiving this connector in its first two
                    // arguments. It is stored so later events can name it.
                    this._Channel = _Host.CreateNewChannel(this, this, null);
                    this._Host.ConnectCompleted(this, this._Channel, error);
                }
                else
                {
                    // On failure the host is told with a null channel, and _Channel keeps whatever
                    // value it had.
                    this._Host.ConnectCompleted(this, null, error);
                }
            }

            protected abstract bool CanSendAndWait { get; }

            protected abstract bool CanSendWithoutWait { get; }


            protected abstract bool CanRequestAndWait { get; }

            protected abstract bool CanRequestWithoutWait { get; }

            /// <summary>
            /// Both arguments are ignored: liveness is that of the one underlying connection.
            /// </summary>
            bool ITransmitter.IsAlive(object context, IChannel channel)
            {
                return _Connection != null && _Connection.IsConnected;
            }

            bool ITransmitter.CanSendAndWait
            {
                get { return CanSendAndWait; }
            }

            bool ITransmitter.CanSendWithoutWait
            {
                get { return CanSendWithoutWait; }
            }

            bool ITransmitter.CanRequestAndWait
            {
                get { return CanRequestAndWait; }
            }

            bool ITransmitter.CanRequestWithoutWait
            {
                get { return CanRequestWithoutWait; }
            }

            void ITransmitter.SendAndWait(object context, IChannel channel, object message)
            {
                // Requires Connect to have run, since that is where _Connection is created. A
                // message of any other type throws UnexpectedTypeException naming the expected and
                // actual types.
                if (message is IBinaryBufferMessage)
                {
                    _Connection.SendAndWait((IBinaryBufferMessage)message, null);
                }
                else
                {
                    UnexpectedTypeException error = new UnexpectedTypeException()
                    {
                        Target = this.GetType(),
                        ExpectedType = typeof(IBinaryBufferMessage),
                        ActualType = message.GetType()
                    };
                    throw error;
                }
            }

            void ITransmitter.SendWithoutWait(object context, IChannel channel, object message, MessageCallback callback)
            {
                if (message is IBinaryBufferMessage)
                {
                    MessageCallback internalCallback = null;
                    if (callback != null)
                    {
                        // The wrapper makes the caller's callback see the channel as sender
                        // instead of the socket client.
                        if (internalCallback == null) internalCallback = (sender, msg, error) => callback(channel, msg, error);
                        _Connection.SendWithoutWait((IBinaryBufferMessage)message, internalCallback);
                    }
                    else
                    {
                        _Connection.SendWithoutWait((IBinaryBufferMessage)message, null);
                    }
                }
                else
                {
                    // A wrong type is not thrown here. The error goes to the callback, if any, and
                    // then to the host's send-completed notification with the message as context,
                    // the same host call a completed client send makes.
                    UnexpectedTypeException error = new UnexpectedTypeException()
                    {
                        Target = this.GetType(),
                        ExpectedType = typeof(IBinaryBufferMessage),
                        ActualType = message.GetType()
                    };

                    if (callback != null) callback(channel, message, error);
                    _Host.MessageSendCompleted(this, channel, message, error);
                }
            }

            object ITransmitter.RequestAndWait(object context, IChannel channel, object message)
            {
                // Throws regardless of what the subclass reports through CanRequestAndWait;
                // RequestWithoutWait below does the same.
                throw new NotSupportedException();
            }

            void ITransmitter.RequestWithoutWait(object context, IChannel channel, object message, MessageCallback callback)
            {
                throw new NotSupportedException();
            }

            void IDisconnector.Disconnect(IChannel channel, ActionCallback callback)
            {
                // The caller's callback receives this connector as sender. The channel argument is
                // ignored. When no connection was ever built nothing is called, so the callback
                // does not run.
                ActionCallback internalCallback = (sender, error) => { if (callback != null) callback(this, error); };
                if (_Connection != null)
                {
                    this._Connection.Disconnect(internalCallback);
                }

            }

            /// <summary>
            /// Assign before Connect; the forwarding handlers read it on every event.
            /// </summary>
            IConnectorHost IConnector.Host
            {
                get { return _Host; }
                set { _Host = value; }
            }

            bool IConnector.IsConnected
            {
                get { return _Connection != null && _Connection.IsConnected; }
            }

            /// <summary>
            /// Throws if no Host is set. The callback may be null.
            /// </summary>
            void IConnector.Connect(ActionCallback callback)
            {
                this.BuildConnection();
                // The wrapper reports this connector, not the socket client, as the callback's
                // sender.
                _Connection.Connect(this._ClientSettings, (sender, error) =>
                {
                    if (callback != null) callback(this, error);
                });
            }
        }
    }
}
