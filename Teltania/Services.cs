using Teltania.Runtime;

namespace Teltania
{
    /// <summary>
    /// Creates the implementations of contracts: the [ImplementContract] classes of the loaded
    /// assemblies that use Teltania.
    /// </summary>
    public static class Services
    {
        private static readonly ServiceRegistry registry = new ServiceRegistry();

        /// <summary>
        /// Returns the implementation of T, honouring its creation mode; the default of T when no
        /// loaded assembly implements it.
        /// </summary>
        public static T Create<T>()
        {
            return (T)registry.Create(typeof(T));
        }
    }
}
