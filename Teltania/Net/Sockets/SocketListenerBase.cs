/*
 * Adapts a socket server to the listener, disconnector and transmitter roles, with every event
 * forwarded to a host that also creates the channels. The host must be set first; StartListening
 * then builds the server once, wires its events and starts it with the settings. Those settings
 * carry a factory that calls back into this class, so each accepted client gets a
 * ChannelServerContext already paired with a new channel. The server's later events arrive with
 * that context as sender and reach the host as the paired channel. Sends and disconnects go the
 * other way, from a channel to its context.
 */
using System;
using System.Net;
using System.Net.Sockets;


using Teltania.Protocol;
using Teltania.IO;

namespace Teltania.Net
{
    namespace Sockets
    {
        /// <summary>
        /// Adapts an ISocketServer to the listener and transmitter interfaces; each accepted client
        /// gets a ChannelServerContext paired with its channel.
        /// </summary>
        public abstract class SocketListenerBase : IDisconnector, IListener, ITransmitter
        {
            /// <summary>
            /// Stays null until the first StartListening, then is kept and reused by every later
            /// start, stop, send and disconnect.
            /// </summary>
            private ISocketServer _Server;
            /// <summary>
            /// Passed whole to the server on each StartListening; its client context factory is
            /// pointed back at this listener.
            /// </summary>
            private SocketServerSettings _Settings;
            /// <summary>
            /// Gets every forwarded event and creates each client's channel, so it must be set
            /// before listening and before any client is accepted.
            /// </summary>
            private IListenerHost _Host;

            /// <summary>
            /// The client context factory is hooked here, and again on every Settings object
            /// assigned later through the setter.
            /// </summary>
            protected SocketListenerBase()
            {
                _Settings = new SocketServerSettings();
                // Hooking the factory here means contexts created through these settings come from
                // CreateNewClientContext, and so get channels from this listener's host.
                _Settings.CreateNewClientContext = CreateNewClientFunc;
            }

            protected abstract ISocketServer OnCreateServer();

            public string Hostname
            {
                get { return _Settings.Hostname; }
                set { _Settings.Hostname = value; }
            }

            public Int32 Port
            {
                get { return _Settings.Port; }
                set { _Settings.Port = value; }
            }

            public AddressFamily AddressFamily
            {
                get { return _Settings.AddressFamily; }
                set { _Settings.AddressFamily = value; }
            }

            public EndPoint ListenOnEndpoint
            {
                get { return _Settings.ListenOnEndpoint; }
                set { _Settings.ListenOnEndpoint = value; }
            }

            public SocketServerSettings Settings
            {
                get { return _Settings; }
                // Any factory already set on the assigned object is replaced, so contexts still
                // come from this listener.
                set { _Settings = value; _Settings.CreateNewClientContext = CreateNewClientFunc; }
            }

            /// <summary>
            /// Needs Host to be set, because the channel is created through it. The channel is
            /// attached to the context before the context is returned to the server.
            /// </summary>
            protected virtual ISocketServerClientContext CreateNewClientContext()
            {
                ChannelServerContext ctx = new ChannelServerContext();
                // The new context goes to the host with the channel, so that GetInternalContext
                // later gives it back to Disconnect and SendWithoutWait.
                IChannel channel = this._Host.CreateNewChannel(this, this, ctx);
                // Links the context to the channel; the event handlers below read it back through
                // GetChannel.
                ctx.SetChannel(channel);
                return ctx;
            }

            /// <summary>
            /// Throws without a Host. The server is created and wired only once.
            /// </summary>
            private void BuildServer()
            {
                if (this._Host == null)
                {
                    throw new Exception(NetExceptionMessages.CantRunTaskWithoutListenerHost);
                }

                if (_Server == null)
                {
                    // OnCreateServer runs at most once per listener, because later calls find
                    // _Server already set.
                    _Server = OnCreateServer();
                    // Each handler is attached only once, since this block runs only while _Server
                    // is null.
                    _Server.StartCompleted += ServerStarted;
                    _Server.StartListeningCompleted += ServerStartListeningCompleted;
                    _Server.StopListeningCompleted += ServerStopListeningCompleted;
                    _Server.StopCompleted += ServerStopped;
                    _Server.ClientConnected += ClientConnected;
                    _Server.DisconnectCompleted += ClientDisconnected;
                    _Server.MessageSendCompleted += MessageSendCompleted;
                    _Server.MessageReceived += MessageReceived;
                }
            }

            /// <summary>
            /// The sender of each server event must be a ChannelServerContext; any other context
            /// type fails on this cast.
            /// </summary>
            private void MessageReceived(object sender, object context, Exception error)
            {
                ChannelServerContext c = (ChannelServerContext)sender;
                this._Host.MessageReceived(this, c.GetChannel(), context);
            }

            private void MessageSendCompleted(object sender, object context, Exception error)
            {
                // The send error and the sent context are passed on unchanged, with the channel in
                // place of the server context.
                ChannelServerContext c = (ChannelServerContext)sender;
                this._Host.MessageSendCompleted(this, c.GetChannel(), context, error);
            }

            private void ClientDisconnected(object sender, Exception error)
            {
                // The disconnect error reaches the host together with the channel of the client
                // that left.
                ChannelServerContext clientInfo = (ChannelServerContext)sender;
                this._Host.DisconnectCompleted(this, clientInfo.GetChannel(), error);
            }

            private void ClientConnected(object sender, Exception error)
            {
                // The error argument is dropped here; the host learns only which channel
                // connected.
                ChannelServerContext clientInfo = (ChannelServerContext)sender;
                this._Host.ClientConnected(this, clientInfo.GetChannel());
            }

            /// <summary>
            /// Does nothing; the host hears of stopping only through StopListeningCompleted.
            /// </summary>
            private void ServerStopped(object sender, Exception error)
            {
            }

            private void ServerStopListeningCompleted(object sender, Exception error)
            {
                // The host is told with this listener as sender, not the underlying server.
                this._Host.StopListeningCompleted(this, error);
            }

            private void ServerStartListeningCompleted(object sender, Exception error)
            {
                // This is the only start notification the host gets, and it carries the error from
                // the server.
                this._Host.StartListeningCompleted(this, error);
            }

            /// <summary>
            /// Does nothing; start completion reaches the host through
            /// ServerStartListeningCompleted.
            /// </summary>
            private void ServerStarted(object sender, Exception error)
            {
            }

            /// <summary>
            /// The channel must be an AbstractChannel whose internal context is the one created for
            /// it by CreateNewClientContext.
            /// </summary>
            void IDisconnector.Disconnect(IChannel channel, ActionCallback callback)
            {
                // Any channel that is not an AbstractChannel throws InvalidCastException before
                // the server is asked.
                AbstractChannel channelEx = (AbstractChannel)channel;
                ISocketServerClientContext socketServerClientContext = (ISocketServerClientContext)channelEx.GetInternalContext();
                // The wrapper makes this listener the sender and lets callback be null.
                ActionCallback internalCallback = (sender, error) => { if (callback != null) callback(this, error); };
                // Uses _Server directly, so it needs a server built by an earlier StartListening.
                _Server.Disconnect(socketServerClientContext, internalCallback);
            }

            IListenerHost IListener.Host
            {
                get { return _Host; }
                set { _Host = value; }
            }

            bool IListener.IsListening
            {
                // False until the first StartListening builds the server, and then whatever the
                // server reports.
                get { return _Server != null && _Server.IsListening; }
            }

            void IListener.StartListening(ActionCallback callback)
            {
                // An exception from here, such as a missing host, reaches the caller and the
                // callback is not invoked.
                this.BuildServer();
                ActionCallback internalCallback = (sender, error) =>
                {
                    if (callback != null)
                    {
                        callback(this, error);
                    }
                };
                // The result arrives through internalCallback, which reports this listener instead
                // of the server as sender.
                _Server.Start(this._Settings, internalCallback);
            }

            /// <summary>
            /// Invoked without BuildServer, so it relies on the server already existing. The
            /// callback may be null.
            /// </summary>
            void IListener.StopListening(ActionCallback callback)
            {
                ActionCallback internalCallback = (sender, error) =>
                {
                    if (callback != null) callback(this, error);
                };
                _Server.Stop(internalCallback);
            }

            bool ITransmitter.IsAlive(object context, IChannel channel)
            {
                // Uses the context argument rather than the channel, so it returns false when the
                // context is not a server client context.
                ISocketServerClientContext clientContext = context as ISocketServerClientContext;
                // The null check on Socket comes first, so a context without a socket counts as
                // not alive instead of throwing.
                return clientContext != null && clientContext.Socket != null && clientContext.Socket.Connected;
            }

            /// <summary>
            /// Subclasses state which transmit modes they support; the ITransmitter properties
            /// below only pass these values on.
            /// </summary>
            protected abstract bool CanSendAndWait { get; }

            protected abstract bool CanSendWithoutWait { get; }

            protected abstract bool CanRequestAndWait { get; }

            protected abstract bool CanRequestWithoutWait { get; }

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

            /// <summary>
            /// The context is cast, not checked, so it must be an ISocketServerClientContext.
            /// </summary>
            void ITransmitter.SendAndWait(object context, IChannel channel, object message)
            {
                if (message is IBinaryBufferMessage)
                {
                    // The server context comes from the context argument, not from the channel.
                    ISocketServerClientContext ctx = (ISocketServerClientContext)context;
                    _Server.SendAndWait(ctx, (IBinaryBufferMessage)message, null);
                }
                else
                {
                    // Thrown to the caller; neither the host nor any callback hears of it.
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
                    // The send context comes from the channel, and the context argument is ignored
                    // here, unlike SendAndWait.
                    AbstractChannel channelEx = (AbstractChannel)channel;
                    ISocketServerClientContext ctx = (ISocketServerClientContext)channelEx.GetInternalContext();
                    MessageCallback internalCallback = null;
                    if (callback != null)
                    {
                        // The wrapper reports the caller's channel as sender, in place of whatever
                        // the server passes.
                        if (internalCallback == null) internalCallback = (sender, msg, error) => callback(channel, msg, error);
                        _Server.SendWithoutWait(ctx, (IBinaryBufferMessage)message, internalCallback);
                    }
                    else
                    {
                        _Server.SendWithoutWait(ctx, (IBinaryBufferMessage)message, null);
                    }
                }
                else
                {
                    UnexpectedTypeException error = new UnexpectedTypeException()
                    {
                        Target = this.GetType(),
                        ExpectedType = typeof(IBinaryBufferMessage),
                        ActualType = message.GetType()
                    };

                    // The callback runs before the host; the rejected message itself goes to the
                    // host as the send context.
                    if (callback != null)
                        callback(channel, message, error);

                    _Host.MessageSendCompleted(this, channel, message, error);
                }
            }

            /// <summary>
            /// Always throws, whatever CanRequestAndWait returns in a subclass.
            /// </summary>
            object ITransmitter.RequestAndWait(object context, IChannel channel, object message)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Always throws NotSupportedException, whatever CanRequestWithoutWait returns, and the
            /// callback is never invoked.
            /// </summary>
            void ITransmitter.RequestWithoutWait(object context, IChannel channel, object message, MessageCallback callback)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Goes through the virtual CreateNewClientContext, so a subclass override also takes
            /// effect for contexts created through the settings.
            /// </summary>
            private ISocketServerClientContext CreateNewClientFunc()
            {
                return CreateNewClientContext();
            }
        }
    }
}
