/*
 * Gives the absolute value of an int by negating any value below zero.
 */
namespace Teltania.Utils
{
    internal static class Mathx
    {
        public static int Abs(int value)
        {
            return value < 0 ? -value : value;
        }
    }
}
