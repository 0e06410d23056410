namespace Teltania.Runtime
{
    /// <summary>
    /// Owner of a stackable type resolver, such as the resolver stack it sits in.
    /// </summary>
    public interface IStackableTypeResolverOwner
    {
    }
}
