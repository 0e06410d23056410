/*
 * Base for modules bound to a database. Setting Database stores the new value and then calls
 * OnSetDatabase with the old and new values. RegisterTypes hands off to the subclass's
 * OnRegisterTypes.
 */
using Teltania.Data;

namespace Teltania.Modules
{
  public abstract class DataModuleBase : ModuleBase, IDataModule
  {
    private IDatabase mDatabase;

    public IDatabase Database
    {
      get
      {
        return this.mDatabase;
      }
      set
      {
        // The hook runs even when the same value is assigned again, and the new value is already
        // visible when it runs.
        IDatabase oldDatabase = mDatabase;
        this.mDatabase = value;
        this.OnSetDatabase(oldDatabase, this.mDatabase);
      }
    }

    protected virtual void OnSetDatabase(IDatabase oldValue, IDatabase newValue)
    {
    }

    protected abstract void OnRegisterTypes();
    
    public void RegisterTypes()
    {
      OnRegisterTypes();
    }
  }
}
