/*
 * Receives notice from a CommandCollection that was cleared, or had an item added or removed.
 */
namespace Teltania.Data.Persistence
{
	/// <summary>
	/// Summary description for ICommandCollectionParent.
	/// </summary>
	public interface ICommandCollectionParent
	{
		void ItemsCleared(CommandCollection sender);
		void ItemsAdded(CommandCollection sender, object value);
		void ItemsRemoved(CommandCollection sender, object value);
	}
}
