/*
 * The layer handles it as it handles a property update, writing the whole object.
 */
namespace Teltania.Data.Persistence
{
    public class UpdateObjectCommand : PersistentObjectCommand
    {
        public UpdateObjectCommand()
        {
        }

        public UpdateObjectCommand(IPersistentObject target)
            : base(target)
        {
        }
    }
}
