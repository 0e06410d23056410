/*
 * Origin a seek offset counts from: beginning, current position or end.
 */
namespace Teltania.IO
{
	public enum SeekFrom
	{
		Begin,
		Current,
		End
	}
}
