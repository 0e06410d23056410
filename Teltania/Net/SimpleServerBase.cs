/*
 * Defines a server base that drives a listener supplied by a subclass and reports its lifecycle
 * through events. Start and Stop act only when IsListening says a change is needed, then call the
 * virtual OnStart or OnStop, which pass a completion lambda to the listener. That lambda raises
 * Started, StartFailed or Stopped and then calls the caller's optional callback. Channel connect
 * and disconnect notifications from the communicator base are passed on as ClientConnected and
 * ClientDisconnected.
 */
using System;
using Teltania.IO;
using Teltania.Protocol;

namespace Teltania.Net
{
    public abstract class SimpleServerBase : SimpleCommunicatorBase
    {
        public event EventHandler Started;

        protected void RaiseEventStarted()
        {
            Started?.Invoke(this, EventArgs.Empty);
        }

        public event ActionCallback StartFailed;

        protected void RaiseEventStartFailed(Exception error)
        {
            StartFailed?.Invoke(this, error);
        }

        public event ActionCallback Stopped;

        protected void RaiseEventStopped()
        {
            Stopped?.Invoke(this, null);
        }

        public event ChannelEventHandler ClientConnected;

        protected void RaiseEventClientConnected(IChannel channel)
        {
            // Copying the delegate to a local first keeps a handler that unsubscribes on another
            // thread from nulling it between the check and the call.
            var handler = ClientConnected;
            if (handler != null) handler.Invoke(this, channel);
        }

        public event ChannelEventHandler ClientDisconnected;

        protected void RaiseEventClientDisconnected(IChannel channel)
        {
            var handler = ClientDisconnected;
            if (handler != null) handler.Invoke(this, channel);
        }

        public bool IsListening
        {
            get { return OnGetListener().IsListening; }
        }

        /// <summary>
        /// IsListening, OnStart and OnStop each call this separately, so the guard and the action
        /// refer to one listener only if it returns the same instance every time.
        /// </summary>
        protected abstract IListener OnGetListener();

        protected virtual void OnStart(ActionCallback callback)
        {
            // Both transformer lists must be non-empty. The throw here is caught by Start and
            // reported through StartFailed and the callback, the same way as an asynchronous
            // failure from the listener.
            if (this.IncomingTransformers.Count == 0)
            {
                throw new Exception(NetExceptionMessages.IncomingTransformerHasNoElement);
            }

            if (this.OutgoingTransformers.Count == 0)
            {
                throw new Exception(NetExceptionMessages.OutgoingTransformerHasNoElement);
            }

            OnGetListener().StartListening((sender, error) =>
            {
                if (error == null)
                {
                    RaiseEventStarted();
                }
                else
                {
                    RaiseEventStartFailed(error);
                }

                if (callback != null)
                {
                    callback.Invoke(this, error);
                }
            });
        }

        protected virtual void OnStop(ActionCallback callback)
        {
            OnGetListener().StopListening((sender, error) =>
            {
                // Stopped is raised even when the listener reports an error; that error reaches
                // only the callback.
                RaiseEventStopped();
                if (callback != null)
                {
                    callback.Invoke(this, error);
                }
            });
        }

        public void Start(ActionCallback callback = null)
        {
            if (!IsListening)
            {
                try
                {
                    OnStart(callback);
                }
                catch (Exception ex)
                {
                    RaiseEventStartFailed(ex);
                    if (callback != null)
                    {
                        callback.Invoke(this, ex);
                    }
                }
            }
        }

        public void Stop(ActionCallback callback = null)
        {
            if (IsListening)
            {
                try
                {
                    OnStop(callback);
                }
                catch (Exception ex)
                {
                    if (callback != null)
                    {
                        callback.Invoke(this, ex);
                    }
                }
            }
        }

        protected override void OnChannelConnected(IChannel channel)
        {
            // Base handling runs before ClientConnected handlers are told of the channel.
            base.OnChannelConnected(channel);
            this.RaiseEventClientConnected(channel);
        }

        protected override void OnChannelDisconnected(IChannel channel)
        {
            base.OnChannelDisconnected(channel);
            this.RaiseEventClientDisconnected(channel);
        }
    }
}
