/*
 * Value type with four string fields: Method, Class, File and Line.
 */
namespace Teltania.Exceptions
{
    public struct StackTraceInfo
    {
        public string Method;
        public string Class;
        public string File;
        public string Line;
    }
}
