/*
 * Base for commands that act on one persistent object. The savable Target holds the object, and
 * ToString describes it.
 */
using System;

namespace Teltania.Data.Persistence
{
  public class PersistentObjectCommand : PersistentCommand
  {
    private IPersistentObject mTarget;

    [Teltania.SavableAttribute]
    public IPersistentObject Target
    {
      get { return mTarget; }
      set { mTarget = value; }
    }

    public override string ToString()
    {
      string result = "";
      if (mTarget == null)
      {
        result = "Target: null";
      }
      else
      {
        // Reports the identifier, the Modified and Persistent flags, and the target's own
        // ToString.
        result = string.Format("Target: ID: {0} - Modified: {1} - Persisted: {2} - Object: {3}", mTarget.GetIdentifier(), mTarget.Modified, mTarget.Persistent, mTarget);
      }
      return result;
    }

    public PersistentObjectCommand()
    {
    }

    public PersistentObjectCommand(IPersistentObject target)
    {
      mTarget = target;
    }
  }
}
