/*
 * Array length encodings: Default, None, or a one, two or four byte length.
 */
namespace Teltania.IO
{
	public enum ArrayLengthMode
	{
		Default,
		None,
		OneByte,
		TwoByte,
		FourByte,
	}
}
