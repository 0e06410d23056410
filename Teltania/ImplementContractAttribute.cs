using System;

namespace Teltania
{
    /// <summary>
    /// Marks a class as the implementation that Services.Create hands out for ContractType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ImplementContractAttribute : Attribute
    {
        public Type ContractType { get; set; }
        public ServiceCreationMode CreationMode { get; set; }
    }
}
