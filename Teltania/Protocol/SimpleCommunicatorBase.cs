/*
 * Serves as host for listeners and connectors alike, so one subclass can act as server or client.
 * Each new connection becomes a Channel with its own Session and this instance as host, so the
 * channel's sends and requests come back through IChannelHost. There the message is transformed
 * and handed to that channel's transmitter with its tag. Connect and disconnect notices reach the
 * OnChannel hooks, and received data passes through Receive into OnMessageReceived. Subclasses
 * customise behaviour by overriding those hooks and pushing transformers onto the two stacks.
 */
using System;
using Teltania.Collections;
using Teltania.ComponentModel;
using Teltania.Net;

namespace Teltania.Protocol
{
    /// <summary>
    /// Host of listeners, connectors and their channels: received messages go through the incoming
    /// transformer stack, sent ones through the outgoing stack, which must end in an
    /// IBinaryBufferMessage for the transmitter.
    /// </summary>
    public abstract class SimpleCommunicatorBase : ICommunicator, IListenerHost, IConnectorHost, IChannelHost
    {
        /// <summary>
        /// One pair of stacks per communicator, shared by all its channels; the properties return
        /// the stacks themselves, so callers push onto them directly.
        /// </summary>
        private StackTransformer mIncomingTransformers = new StackTransformer();
        private StackTransformer mOutgoingTransformers = new StackTransformer();

        protected SimpleCommunicatorBase()
        {
        }

        public StackTransformer IncomingTransformers
        {
            get { return mIncomingTransformers; }
        }

        public StackTransformer OutgoingTransformers
        {
            get { return mOutgoingTransformers; }
        }

        protected virtual void OnChannelConnected(IChannel channel)
        {
        }

        protected virtual void OnChannelDisconnected(IChannel channel)
        {
        }

        /// <summary>
        /// Called once for each object the incoming stack gives back.
        /// </summary>
        protected virtual void OnMessageReceived(IChannel channel, object message)
        {
        }

        private IChannel CreateChannel(ITransmitter transmitter, object transmitterTag)
        {
            // The channel gets this instance as its host, which is what routes its Send, Request
            // and Close into the IChannelHost methods below.
            Channel channel = new Channel(this, transmitter, transmitterTag);
            channel.Session = new Session();
            return channel;
        }

        /// <summary>
        /// A null result means the message is not complete yet; a collection holds several. A
        /// message that can't be processed is logged and closes only its own channel.
        /// </summary>
        private void Receive(IChannel channel, object message)
        {
            try
            {
                object result = mIncomingTransformers.Transform(channel, message);
                // If the stack returns a collection of two objects, OnMessageReceived runs twice,
                // in enumeration order.
                if (result is ICollection)
                {
                    foreach (object entry in (ICollection)result)
                        OnMessageReceived(channel, entry);
                }
                else if (result != null)
                    OnMessageReceived(channel, result);
            }
            catch (Exception error)
            {
                // Exceptions thrown by OnMessageReceived land here too, so a failing handler also
                // closes the channel; entries already delivered before the failure stay delivered.
                Log.Error(error);
                channel.Close();
            }
        }

        #region IListenerHost
        /// <summary>
        /// Start and stop results of a listener are not acted on.
        /// </summary>
        void IListenerHost.StartListeningCompleted(IListener sender, Exception error) { }

        void IListenerHost.StopListeningCompleted(IListener sender, Exception error) { }

        IChannel IListenerHost.CreateNewChannel(IListener sender, ITransmitter transmitter, object transmitterTag)
        {
            return CreateChannel(transmitter, transmitterTag);
        }

        void IListenerHost.ClientConnected(IListener sender, IChannel channel)
        {
            // Accepted connections carry no error, so every one reaches the hook.
            OnChannelConnected(channel);
        }

        void IListenerHost.DisconnectCompleted(IListener sender, IChannel channel, Exception error)
        {
            // Disconnects reach the hook whatever the error.
            OnChannelDisconnected(channel);
        }

        void IListenerHost.MessageReceived(IListener sender, IChannel channel, object message)
        {
            Receive(channel, message);
        }

        /// <summary>
        /// Send completion is not acted on here; a caller learns of it only through the callback
        /// given to the transmitter.
        /// </summary>
        void IListenerHost.MessageSendCompleted(IListener sender, IChannel channel, object message, Exception error) { }
        #endregion

        #region IConnectorHost
        IChannel IConnectorHost.CreateNewChannel(IConnector sender, ITransmitter transmitter, object transmitterTag)
        {
            return CreateChannel(transmitter, transmitterTag);
        }

        void IConnectorHost.ConnectCompleted(IConnector sender, IChannel channel, Exception error)
        {
            // A failed connect reaches no hook at all, so a subclass sees nothing of it.
            if (error == null)
                OnChannelConnected(channel);
        }

        void IConnectorHost.DisconnectCompleted(IConnector sender, IChannel channel, Exception error)
        {
            OnChannelDisconnected(channel);
        }

        void IConnectorHost.MessageReceived(IConnector sender, IChannel channel, object message)
        {
            Receive(channel, message);
        }

        void IConnectorHost.MessageSendCompleted(IConnector sender, IChannel channel, object message, Exception error) { }
        #endregion

        #region IChannelHost
        void IChannelHost.SendWithoutWait(IChannel channel, object message, MessageCallback callback)
        {
            // Only channels derived from AbstractChannel can be hosted; any other IChannel throws
            // InvalidCastException.
            AbstractChannel c = (AbstractChannel)channel;
            // The outgoing stack runs on the caller's thread before the transmitter is involved,
            // so an exception from a transformer reaches the caller of Send rather than the catch
            // in Receive.
            c.Transmitter.SendWithoutWait(c.GetInternalContext(), channel, mOutgoingTransformers.Transform(channel, message), callback);
        }

        void IChannelHost.RequestWithoutWait(IChannel channel, object message, MessageCallback callback)
        {
            AbstractChannel c = (AbstractChannel)channel;
            // Same path as sends: transform first, then the channel's transmitter with its tag.
            c.Transmitter.RequestWithoutWait(c.GetInternalContext(), channel, mOutgoingTransformers.Transform(channel, message), callback);
        }

        /// <summary>
        /// The transmitter must also implement IDisconnector; otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        void IChannelHost.Close(IChannel channel, ActionCallback callback)
        {
            ((IDisconnector)((AbstractChannel)channel).Transmitter).Disconnect(channel, callback);
        }
        #endregion

        /// <summary>
        /// The channel a communicator gives each connection.
        /// </summary>
        private sealed class Channel : AbstractChannel
        {
            /// <summary>
            /// Adds nothing; it exists only because AbstractChannel cannot be instantiated.
            /// </summary>
            public Channel(IChannelHost host, ITransmitter transmitter, object transmitterTag)
                : base(host, transmitter, transmitterTag)
            {
            }
        }

        private sealed class Session : ISession
        {
            /// <summary>
            /// Each Session owns its own parameters, so values set on one channel's session are not
            /// seen by another channel.
            /// </summary>
            private ISessionParameters mParameters = new SessionParameters();

            public object UserId
            {
                // Sessions here are anonymous: no user id, and IsAuthenticated is false.
                get { return null; }
            }

            public bool IsAuthenticated
            {
                get { return false; }
            }

            public ISessionParameters Parameters
            {
                get { return mParameters; }
            }
        }
    }
}
