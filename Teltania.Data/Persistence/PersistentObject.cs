/*
 * Base class for objects the persistence layer tracks: it holds the stored and modified flags that
 * the layer and context set, the context it is attached to, and the route for property change
 * notices. Subclass setters call PropertyChanged, which marks the object modified, lets a
 * PersistentContext log the change, then fires Changed. Equality compares the identifiers that
 * subclasses return from OnGetIdentifier.
 */
using System;

namespace Teltania.Data.Persistence
{
    public abstract class PersistentObject : IPersistentObject
    {
        private bool mPersistent = false;
        private bool mModified = false;
        private IPersistentContext mContext;
        private bool mSuppressPropertyChanged = false;
        private PropertyChangedHandler mChangedHandler;

        /// <summary>
        /// Supplies the identifier used for equality, for the cache and for SimplifyBatch's merging
        /// of stored objects.
        /// </summary>
        protected abstract object OnGetIdentifier();

        object IPersistentObject.GetIdentifier()
        {
            return OnGetIdentifier();
        }

        public bool Persistent
        {
            get { return mPersistent; }
        }

        internal void SetPersistentFlag(bool value)
        {
            mPersistent = value;
        }

        public bool Modified
        {
            get { return mModified; }
        }

        internal void SetModifiedFlag(bool value)
        {
            mModified = value;
        }

        public IPersistentContext Context
        {
            get { return mContext; }
            set { mContext = value; }
        }

        /// <summary>
        /// While suppressed nothing happens, not even the modified flag, so values can be set, for
        /// example while loading, without logging commands.
        /// </summary>
        protected void PropertyChanged(string propertyName, object oldValue, object newValue)
        {
            if (!mSuppressPropertyChanged)
            {
                mModified = true;

                OnPropertyChanged(propertyName, oldValue, newValue);

                if (mChangedHandler != null)
                    mChangedHandler(this, propertyName, oldValue, newValue);
            }
        }

        /// <summary>
        /// Only a PersistentContext gets told; with any other context, or none, the change is not
        /// logged. An override that skips this base call stops logging.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            if ((mContext != null ) && (mContext is PersistentContext))
                ((PersistentContext)mContext).DoPropertyChanged(this, propertyName, oldValue, newValue);
        }

        public event PropertyChangedHandler Changed
        {
            add { mChangedHandler += value; }
            remove { mChangedHandler -= value; }
        }

        /// <summary>
        /// The flag is not counted, so after nested suppress calls the first resume turns notices
        /// back on.
        /// </summary>
        public void SuppressPropertyChanged() { mSuppressPropertyChanged = true; }
        public void ResumePropertyChanged() { mSuppressPropertyChanged = false; }

        #region Equals

        public override bool Equals(object obj)
        {
            bool result = false;
            if (obj is IPersistentObject)
            {
                IPersistentObject po = (IPersistentObject)obj;
                object id = po.GetIdentifier();
                object id2 = OnGetIdentifier();

                // Example: identifiers int 5 and int 5 compare equal through CompareTo, while int
                // 5 and long 5 differ in type and fall to reference comparison of two boxes,
                // giving false. Two objects whose identifiers are both null are equal.
                if ((id2 is IComparable) && (id != null) && (id2.GetType().Equals(id.GetType())))
                    result = ((IComparable)id2).CompareTo(id) == 0;
                else
                    result = (id == id2);
            }
            else 
                result = base.Equals(obj);

            return result;
        }

        #endregion
    }
}
