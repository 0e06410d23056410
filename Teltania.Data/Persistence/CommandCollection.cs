/*
 * Typed list of PersistentCommand built on CollectionBase. Each insert, remove and clear is
 * reported first to an optional ICommandCollectionParent, then to Changed subscribers. Replacing
 * an item through the indexer raises neither notice. Changed keeps its subscribers in one delegate
 * field updated by a compare-and-swap loop. GetEnumerator returns a nested enumerator that reads
 * the live list through the indexer.
 */
using System;
using System.Collections;

namespace Teltania.Data.Persistence
{
  public class CommandCollection : CollectionBase
  {
    public CommandCollection() { }

    /// <summary>
    /// Notified before Changed subscribers on every insert, remove and clear.
    /// </summary>
    private ICommandCollectionParent mParent;
    public ICommandCollectionParent Parent
    {
      get { return mParent; }
      set { mParent = value; }
    }

    public PersistentCommand this[int index]
    {
      get
      {
        return (PersistentCommand) List[index];
      }
      set
      {
        List[index] = value;
      }
    }

    public int Add(PersistentCommand value)
    {
      return List.Add(value);
    }

    private EventHandler mChangedHandler;
    /// <summary>
    /// Each accessor reads the current delegate and builds the combined or reduced one.
    /// CompareExchange stores it only if the field still holds what was read; otherwise the loop
    /// retries with the newer value, so a concurrent subscription is not overwritten.
    /// </summary>
    public event EventHandler Changed
    {
      add
      {
        EventHandler current = mChangedHandler;
        EventHandler original = null;
        do
        {
          original = current;
          EventHandler desiredValue = (EventHandler) Delegate.Combine(original, value);
          current = System.Threading.Interlocked.CompareExchange(ref mChangedHandler, desiredValue, original);
        }
        while (current != original);
      }
      remove
      {
        EventHandler current = mChangedHandler;
        EventHandler original = null;
        do
        {
          original = current;
          EventHandler desiredValue = (EventHandler) Delegate.Remove(original, value);
          current = System.Threading.Interlocked.CompareExchange(ref mChangedHandler, desiredValue, original);
        }
        while (current != original);
      }
    }


    public bool Contains(PersistentCommand value)
    {
      return List.Contains(value);
    }

    public int IndexOf(PersistentCommand value)
    {
      return List.IndexOf(value);
    }

    public void Remove(PersistentCommand value)
    {
      List.Remove(value);
    }

    public IEnumerator GetEnumerator()
    {
      return new PersistentCommandCollectionEnumerator(this);
    }

    public void Insert(int index, PersistentCommand value)
    {
      List.Insert(index, value);
    }

    /// <summary>
    /// Runs after CollectionBase.Clear. The parent gets one ItemsCleared call without the removed
    /// items, and no per-item removal notice is raised.
    /// </summary>
    protected override void OnClearComplete()
    {
      base.OnClearComplete();
      if (mParent != null)
      {
        mParent.ItemsCleared(this);
      }
      if (mChangedHandler != null)
      {
        mChangedHandler(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Reached by both Add and Insert; value is the command just inserted.
    /// </summary>
    protected override void OnInsertComplete(int index, object value)
    {
      base.OnInsertComplete(index, value);
      if (mParent != null)
      {
        mParent.ItemsAdded(this, value);
      }
      if (mChangedHandler != null)
      {
        mChangedHandler(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Reached by Remove and by CollectionBase.RemoveAt.
    /// </summary>
    protected override void OnRemoveComplete(int index, object value)
    {
      base.OnRemoveComplete(index, value);
      if (mParent != null)
      {
        mParent.ItemsRemoved(this, value);
      }
      if (mChangedHandler != null)
      {
        mChangedHandler(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Keeps no copy or version number of the list, so changes made during enumeration are seen
    /// instead of rejected.
    /// </summary>
    public class PersistentCommandCollectionEnumerator : IEnumerator
    {
      int mIndex;
      PersistentCommand mCurrentElement;
      CommandCollection mCollection;
      internal PersistentCommandCollectionEnumerator(CommandCollection collection)
      {
        mIndex = -1;
        mCollection = collection;
      }

      public PersistentCommand Current
      {
        get
        {
          // Throws before the first MoveNext and after MoveNext has returned false, since the
          // index then sits at -1 or Count.
          if ((mIndex == -1) || (mIndex >= mCollection.Count))
          {
            throw new IndexOutOfRangeException("Enumerator not started.");
          }
          return mCurrentElement;
        }
      }

      object IEnumerator.Current
      {
        get
        {
          if ((mIndex == -1) || (mIndex >= mCollection.Count))
          {
            throw new IndexOutOfRangeException("Enumerator not started.");
          }
          return mCurrentElement;
        }
      }

      public void Reset()
      {
        mIndex = -1;
        mCurrentElement = null;
      }

      /// <summary>
      /// With two items, the index goes from -1 to 0 to 1 while returning true. The third call
      /// parks it at 2 and returns false.
      /// </summary>
      public bool MoveNext()
      {
        if (mIndex < mCollection.Count - 1) // increment index and return true
        {
          mIndex++;
          mCurrentElement = mCollection[mIndex];
          return true;
        }
        mIndex = mCollection.Count;
        return false;
      }
    }
  }
}
