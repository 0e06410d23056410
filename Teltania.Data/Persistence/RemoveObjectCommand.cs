/*
 * Command to remove a persistent object. It only adds a labelled ToString to the target-holding
 * base command.
 */
using System;

namespace Teltania.Data.Persistence
{
  public class RemoveObjectCommand : PersistentObjectCommand
  {
    public override string ToString()
    {
      return string.Format("Remove Object Command - {0}", base.ToString());
    }

    public RemoveObjectCommand()
    {
    }

    public RemoveObjectCommand(IPersistentObject target) : base(target)
    {
    }
  }
}
