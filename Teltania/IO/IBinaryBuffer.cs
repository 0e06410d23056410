namespace Teltania.IO
{
	/// <summary>
	/// Pooled region of a byte array, as handed out by an IBinaryBufferPool.
	/// </summary>
	public interface IBinaryBuffer : IHasByteArray, IPoolableObject
	{
	}
}
