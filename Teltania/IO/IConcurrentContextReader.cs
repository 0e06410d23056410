namespace Teltania.IO
{
	/// <summary>
	/// Reader over an IConcurrentByteStream.
	/// </summary>
	public interface IConcurrentContextReader : IContextReader
	{
	}
}
