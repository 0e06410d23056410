using Teltania.IO;
using Teltania.Utilities;

sealed partial class PooledSocketEventArgs
{
    private static IntIdentifier _globalIdFactory;
    private int __id;
    private int _claims;
    private bool _isCheckedOut;
    private IObjectPool _trackedBy;

    /// <summary>
    /// The connection and the engine an operation runs for, while it is checked out.
    /// </summary>
    internal object _client;
    internal object _transmitter;
}
