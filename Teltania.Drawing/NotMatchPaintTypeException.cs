using System;

namespace Teltania.Drawing
{
    /// <summary>
    /// Raised when a rasterizer is given a paint of a type it cannot draw.
    /// </summary>
    public class NotMatchPaintTypeException : Exception
    {
        public NotMatchPaintTypeException(Type expectedType, Type actualType)
            : base(string.Format("A paint of type {0} is expected, but type {1} was given", expectedType, actualType))
        {
        }

        public static void Publish(Type expectedType, Type actualType)
        {
            throw new NotMatchPaintTypeException(expectedType, actualType);
        }
    }
}
