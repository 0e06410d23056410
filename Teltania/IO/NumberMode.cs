/*
 * Number encodings to choose from: little-endian, big-endian, compact or simple text.
 */
namespace Teltania.IO
{
	public enum NumberMode
	{
		LittleEndian,
		BigEndian,
		Compact,
		SimpleText,
	}
}
