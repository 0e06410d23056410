/*
 * Service registration: contract and service types, creation mode, and CreateNewInstance taking
 * params arguments.
 */
using System;

namespace Teltania.Runtime
{
    public interface IServiceRegistry
	{
		Type ContractType { get; }
		ServiceCreationMode CreationMode { get; }
		Type ServiceType { get; }
		object CreateNewInstance(params object[] args);
	}
}
