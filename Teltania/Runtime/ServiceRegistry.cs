using Teltania.Collections;

namespace Teltania.Runtime
{
    internal sealed partial class ServiceRegistry : IServiceRegistryContainer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceRegistry"/> class.
        /// </summary>
        public ServiceRegistry()
        {
            // The registries are keyed by type. A fresh container holds no registrations.
            this.registries = new TypeDictionary<IServiceRegistry>();
        }
    }
}
