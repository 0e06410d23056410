/*
 * Pool of IBinaryBuffer objects: allocates by size, optionally through a caller-supplied
 * CreateBinaryBufferHandler, or allocates into a given buffer with a flag for keeping its old
 * data.
 */
namespace Teltania.IO
{
	public delegate IBinaryBuffer CreateBinaryBufferHandler();
	public delegate T CreateBinaryBufferHandler<T>() where T : IBinaryBuffer;

	public interface IBinaryBufferPool : IObjectPool
	{
		int Capacity { get; set; }
		IBinaryBuffer Allocate(int size);
		IBinaryBuffer Allocate(int size, CreateBinaryBufferHandler creator);
		void Allocate(int size, IBinaryBuffer message, bool retainOldData);
	}
}
