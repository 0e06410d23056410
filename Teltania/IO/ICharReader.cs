/*
 * Character reader; the ReadChars overload with a buffer can leave the position unchanged.
 */
namespace Teltania.IO
{
	public interface ICharReader
	{
		int ReadChar();
		int PeekChar();
		char[] ReadChars(int count);
		int ReadChars(char[] buffer, int startIdx, int count, bool advancePosition = true);
	}
}
