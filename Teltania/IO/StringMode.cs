/*
 * How a string's extent is marked: length first, null terminator, line feed, or exact.
 */
namespace Teltania.IO
{
	public enum StringMode
	{
		LengthFirst,
		NullTerminated,
		LineFeed,
		Exact,
	}
}
