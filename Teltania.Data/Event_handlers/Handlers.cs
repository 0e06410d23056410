/*
 * Declares an internal class Handlers that has only an empty constructor.
 */
namespace Teltania.Data.Event_handlers
{
    class Handlers
    {
        public Handlers()
        {
            
        }
    }
}
