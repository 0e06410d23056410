/*
 * Command that groups child commands under a scope identifier. Commands, marked savable, holds the
 * children. Parent refers to a collection that this class never sets itself.
 */
namespace Teltania.Data.Persistence
{
  public class TransactionCommand : PersistentCommand
  {
    private object mScopeID;
    public object ScopeID
    {
      get { return mScopeID; }
      set { mScopeID = value; }
    }
    /// <summary>
    /// Starts empty, with no ICommandCollectionParent assigned here.
    /// </summary>
    CommandCollection mCommands = new CommandCollection();
    [Teltania.SavableAttribute]
    public CommandCollection Commands
    {
      get { return mCommands; }
      set { mCommands = value; }
    }

    private CommandCollection mParent;
    public CommandCollection Parent
    {
      get { return mParent; }
      set { mParent = value; }
    }

    public TransactionCommand()
    {
    }

    public TransactionCommand(object scopeID) : base()
    {
      mScopeID = scopeID;
    }
  }
}
