/*
 * Typed pool whose Allocate overloads return and accept T instead of IBinaryBuffer.
 */
namespace Teltania.IO
{
	public interface IBinaryBufferPool<T> : IObjectPool where T : IBinaryBuffer
	{
		int Capacity { get; set; }
		T Allocate(int size);
		T Allocate(int size, CreateBinaryBufferHandler<T> creator);
		void Allocate(int size, T message, bool retainOldData);
	}
}
