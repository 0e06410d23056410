namespace Teltania.IO
{
	/// <summary>
	/// Writer over an IConcurrentByteStream.
	/// </summary>
	public interface IConcurrentContextWriter : IContextWriter
	{
	}
}
