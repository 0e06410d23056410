/*
 * Base for messages that are checked out of a pool, carry a claim count and return themselves to a
 * pool on request. The IPoolableObject members are explicit and forward to protected virtual
 * hooks. Subclasses can override those hooks to clean up before the base hands the instance back
 * to its tracking pool.
 */
using System;
using Teltania.IO;
using Teltania.Threading;

namespace Teltania.Net
{
    public abstract partial class AbstractPoolableMessage : AbstractMessage, IMessage, IPoolableMessage, IPoolableObject
    {
        /// @constructor
        protected AbstractPoolableMessage() : base()
        {
            // The claim count is kept in a ThreadSafeInteger that Claim, Unclaim and CanBeRepooled
            // all use.
            _claims = new ThreadSafeInteger();
            // Every new message starts out tracked by the default pool factory, and TrackedBy can
            // replace it later.
            _trackedBy = MessagePoolFactory.Default;
        }

        protected virtual void OnDiscard()
        {
        }

        /// <summary>
        /// With no tracking pool the instance is handed nowhere. A warning is logged only when both
        /// tracing settings are on.
        /// </summary>
        protected virtual void OnRepool()
        {
            if (_trackedBy != null)
                _trackedBy.Repool(this);
            else if (NetSettings.EnableTracing && NetSettings.TracePoolEvents)
                Log.Warning("Pool ({0}) is gone", GetHashCode());
        }

        protected virtual void OnPrepareToLeavePool()
        {
        }

        protected virtual void OnPrepareToEnterPool()
        {
        }

        #region IPoolableObject
        int IPoolableObject.Id
        {
            get { return OnGetId(); }
        }

        bool IPoolableObject.CanBeRepooled
        {
            // The instance can be repooled only while it is checked out and no claims remain. Any
            // count of 0 or below qualifies, so two Claim calls followed by two Unclaim calls
            // allow it again.
            get { return _isCheckedOut && _claims.Value < 1; }
        }

        int IPoolableObject.Claims
        {
            get { return _claims.Value; }
        }

        bool IPoolableObject.IsCheckedOut
        {
            get { return _isCheckedOut; }
            set { _isCheckedOut = value; }
        }

        IObjectPool IPoolableObject.TrackedBy
        {
            get { return _trackedBy; }
            set { _trackedBy = value; }
        }

        void IPoolableObject.Repool()
        {
            OnRepool();
        }

        void IPoolableObject.Claim()
        {
            _claims.Add(1);
        }

        void IPoolableObject.Unclaim()
        {
            _claims.Substract(1);
        }

        /// <summary>
        /// Exclusive claims are not implemented: this returns null and ExclusiveUnclaim throws
        /// NotSupportedException.
        /// </summary>
        object IPoolableObject.ExclusiveClaim()
        {
            return null;
        }

        void IPoolableObject.ExclusiveUnclaim(object lockGuid)
        {
            throw new NotSupportedException();
        }

        void IPoolableObject.Discard()
        {
            OnDiscard();
        }

        void IPoolableObject.PrepareToLeavePool()
        {
            OnPrepareToLeavePool();
        }

        void IPoolableObject.PrepareToEnterPool()
        {
            OnPrepareToEnterPool();
        }
        #endregion
    }
}
