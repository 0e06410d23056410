using Teltania.IO;
using Teltania.Threading;
using Teltania.Utilities;

namespace Teltania.Net
{
    public abstract partial class AbstractPoolableMessage
    {
        private static readonly IntIdentifier _idFactory = new IntIdentifier();
        private int _id;
        private ThreadSafeInteger _claims;
        private IObjectPool _trackedBy;
        private bool _isCheckedOut;

        /// <summary>
        /// The byte region of buffer-backed messages: the array, where the region starts, its
        /// size, and how many bytes of it are in use.
        /// </summary>
        protected byte[] mBuffer;
        protected int mStartOffset;
        protected int mAllocatedSpace;
        protected int mCount;

        /// <summary>
        /// Ids are given on first use, like those of the pooled socket arguments.
        /// </summary>
        protected virtual int OnGetId()
        {
            if (_id <= 0)
                _id = _idFactory.Create();
            return _id;
        }
    }
}
