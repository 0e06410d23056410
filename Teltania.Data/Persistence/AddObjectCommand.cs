/*
 * Command to add a persistent object. It only adds a labelled ToString to the target-holding base
 * command.
 */
using System;

namespace Teltania.Data.Persistence
{
  public class AddObjectCommand : PersistentObjectCommand
  {
    public override string ToString()
    {
      return string.Format("Add Object Command - {0}", base.ToString());
    }

    public AddObjectCommand()
    {
    }

    public AddObjectCommand(IPersistentObject target) : base(target)
    {
    }
  }
}
