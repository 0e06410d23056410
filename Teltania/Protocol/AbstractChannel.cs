/*
 * Each operation is a thin forwarder. Send and Request are the same calls as their WithoutWait
 * forms. SendAndWait blocks on an event until the host's send callback runs. RequestAndWait goes
 * straight to the transmitter instead of through the host. The host, transmitter and tag are fixed
 * by the constructor, and only Session can change afterwards.
 */
using System;
using System.Threading;
using Teltania.ComponentModel;
using Teltania.Net;

namespace Teltania.Protocol
{
    /// <summary>
    /// Channel over a transmitter: sends, requests and closes go through its host, and the
    /// transmitter's tag is kept as the channel's internal context.
    /// </summary>
    public abstract class AbstractChannel : IChannel
    {
        private IChannelHost mHost;
        private ITransmitter mTransmitter;
        /// <summary>
        /// Opaque to the channel: it is only passed back to the transmitter, in IsAlive and
        /// RequestAndWait, and handed to the host through GetInternalContext.
        /// </summary>
        private object mTransmitterTag;
        private ISession mSession;

        protected AbstractChannel(IChannelHost host, ITransmitter transmitter, object transmitterTag)
        {
            mHost = host;
            mTransmitter = transmitter;
            mTransmitterTag = transmitterTag;
        }

        public object GetInternalContext()
        {
            return mTransmitterTag;
        }

        public ITransmitter Transmitter
        {
            get { return mTransmitter; }
        }

        public ICommunicator Communicator
        {
            get { return mHost as ICommunicator; }
        }

        public bool IsActive
        {
            // Nothing is cached, so every read asks the transmitter again.
            get { return mTransmitter.IsAlive(mTransmitterTag, this); }
        }

        public bool IsSecured
        {
            get { return false; }
        }

        public ISession Session
        {
            get { return mSession; }
            // SimpleCommunicatorBase assigns a fresh Session right after it constructs each
            // channel.
            set { mSession = value; }
        }

        public void Send(object message, MessageCallback callback = null)
        {
            SendWithoutWait(message, callback);
        }

        /// <summary>
        /// Sends through the host and blocks until the send has completed.
        /// </summary>
        public void SendAndWait(object message)
        {
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // The callback sets the event whether or not an error is passed, so a failed send
                // also ends the wait; WaitOne has no timeout, so the call returns only once the
                // host invokes the callback.
                mHost.SendWithoutWait(this, message, (sender, msg, error) => done.Set());
                done.WaitOne();
            }
        }

        public void SendWithoutWait(object message, MessageCallback callback = null)
        {
            mHost.SendWithoutWait(this, message, callback);
        }

        public void Request(object message, MessageCallback callback = null)
        {
            RequestWithoutWait(message, callback);
        }

        public object RequestAndWait(object message)
        {
            // Unlike every other call here, this does not go through the host.
            return mTransmitter.RequestAndWait(mTransmitterTag, this, message);
        }

        public void RequestWithoutWait(object message, MessageCallback callback = null)
        {
            mHost.RequestWithoutWait(this, message, callback);
        }

        public void Close(ActionCallback callback = null)
        {
            mHost.Close(this, callback);
        }
    }
}
