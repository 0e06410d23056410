/*
 * GetInstance returns the nested Singleton's static instance as the shared Clock.
 */
namespace Teltania
{
    public partial class Clock
    {
        private sealed partial class Singleton
        {
            internal static Clock GetInstance()
            {
                return instance;
            }
        }
    }
}
