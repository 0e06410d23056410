/*
 * Socket async event arguments that can live in an object pool. They keep a lazily assigned id, an
 * interlocked claim count and a checked-out flag. They drop their client and transmitter
 * references whenever they are repooled or discarded.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Teltania;
using Teltania.IO;
using Teltania.Utilities;

sealed partial class PooledSocketEventArgs : SocketAsyncEventArgs, IPoolableObject
{
    static PooledSocketEventArgs()
    {
        _globalIdFactory = new IntIdentifier();
    }

    /// <summary>
    /// Ids come from one static factory and are assigned on the first request. A value of zero or
    /// below means no id has been assigned yet.
    /// </summary>
    protected int GetOrCreateId()
    {
        if (__id <= 0)
            __id = _globalIdFactory.Create();
        return __id;
    }

    #region IPoolableObject
    public int Id
    {
        get { return GetOrCreateId(); }
    }

    public bool CanBeRepooled
    {
        // The instance can be repooled only while it is checked out and the claim count is 0 or
        // below.
        get { return _isCheckedOut && _claims < 1; }
    }

    public int Claims
    {
        get { return _claims; }
    }

    public bool IsCheckedOut
    {
        get { return _isCheckedOut; }
        set { _isCheckedOut = value; }
    }

    public IObjectPool TrackedBy
    {
        get { return _trackedBy; }
        set { _trackedBy = value; }
    }

    /// <summary>
    /// References are cleared first so that a pooled instance holds no client. Without a tracker
    /// the instance is only logged, not pooled.
    /// </summary>
    public void Repool()
    {
        _client = null;
        _transmitter = null;

        if (_trackedBy != null)
            _trackedBy.Repool(this);
        else
            Log.Warning("Discard because tracker is missing (#{0}).", Id);
    }

    public void Claim()
    {
        Interlocked.Increment(ref _claims);
    }

    public void Unclaim()
    {
        Interlocked.Decrement(ref _claims);
    }

    public object ExclusiveClaim()
    {
        return null;
    }

    public void ExclusiveUnclaim(object lockGuid)
    {
        throw new NotSupportedException();
    }

    void IPoolableObject.Discard()
    {
        _transmitter = null;
        _client = null;
    }

    void IPoolableObject.PrepareToLeavePool() { }

    void IPoolableObject.PrepareToEnterPool() { }
    #endregion
}
