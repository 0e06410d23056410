using System;
using System.Reflection;

namespace Teltania.Runtime
{
    /// <summary>
    /// The registration of one [ImplementContract] class.
    /// </summary>
    internal sealed class ServiceRegistration : IServiceRegistry
    {
        public ServiceRegistration(Type serviceType, ImplementContractAttribute contract)
        {
            this.ServiceType = serviceType;
            this.ContractType = contract.ContractType;
            this.CreationMode = contract.CreationMode;
        }

        public Type ContractType { get; private set; }
        public ServiceCreationMode CreationMode { get; private set; }
        public Type ServiceType { get; private set; }

        /// <summary>
        /// Non-public constructors are used too, as implementations are often internal.
        /// </summary>
        public object CreateNewInstance(params object[] args)
        {
            return Activator.CreateInstance(this.ServiceType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }
    }
}
