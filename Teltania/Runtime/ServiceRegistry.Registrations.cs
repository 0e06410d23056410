/*
 * Maps contract types to registrations, and Singleton contracts also to their created instance.
 * Set, Create and the Discover pass that Create triggers all lock the instances dictionary, so
 * they run one at a time. Registrations come from explicit Set calls or from scanning assemblies,
 * and scanning happens only when a lookup misses.
 */
using System;
using System.Linq;
using System.Reflection;
using Teltania.Collections;

namespace Teltania.Runtime
{
    internal sealed partial class ServiceRegistry
    {
        /// <summary>
        /// A missing key is read as null, which Create treats as "not registered".
        /// </summary>
        private TypeDictionary<IServiceRegistry> registries;
        private TypeDictionary<object> instances = new TypeDictionary<object>();
        /// <summary>
        /// Each assembly is scanned at most once, so a later miss scans only assemblies loaded
        /// since the previous pass.
        /// </summary>
        private List<Assembly> discovered = new List<Assembly>();

        public void Set(IServiceRegistry registry)
        {
            // Discover calls Set while Create already holds this lock; Monitor locks are
            // reentrant, so this does not deadlock.
            lock (this.instances)
            {
                this.registries[registry.ContractType] = registry;
                // Replacing a registration drops any cached singleton, so the next Create builds
                // from the new registration.
                this.instances.Remove(registry.ContractType);
            }
        }

        /// <summary>
        /// Looks the contract up, discovering newly loaded assemblies when it is not registered
        /// yet; a Singleton is created once, NewOnEachRequest on every call.
        /// </summary>
        public object Create(Type contractType)
        {
            lock (this.instances)
            {
                IServiceRegistry registry = this.registries[contractType];
                if (registry == null)
                {
                    this.Discover();
                    registry = this.registries[contractType];
                    if (registry == null)
                    {
                        return null;
                    }
                }

                if (registry.CreationMode == ServiceCreationMode.NewOnEachRequest)
                {
                    return registry.CreateNewInstance();
                }

                // Creating under the lock keeps a Singleton to one instance even when threads ask
                // at the same moment.
                object instance = this.instances[contractType];
                if (instance == null)
                {
                    instance = registry.CreateNewInstance();
                    this.instances[contractType] = instance;
                }

                return instance;
            }
        }

        /// <summary>
        /// Registers the [ImplementContract] classes of every loaded assembly that is Teltania or
        /// references it and has not been looked at yet.
        /// </summary>
        private void Discover()
        {
            Assembly own = typeof(ServiceRegistry).Assembly;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (this.discovered.Contains(assembly))
                {
                    continue;
                }

                this.discovered.Add(assembly);
                // Assemblies are matched by simple name; one that does not reference Teltania is
                // still marked discovered, so it is never checked again.
                if (assembly != own && !assembly.GetReferencedAssemblies().Any(name => name.Name == own.GetName().Name))
                {
                    continue;
                }

                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException error)
                {
                    // Types that failed to load appear as null entries in this array, which the
                    // loop skips.
                    types = error.Types;
                }

                foreach (Type type in types)
                {
                    // Passing false means an attribute on a base class does not register its
                    // subclasses.
                    ImplementContractAttribute contract = type == null ? null : (ImplementContractAttribute)Attribute.GetCustomAttribute(type, typeof(ImplementContractAttribute), false);
                    if (contract != null)
                    {
                        // When two classes claim the same contract, the one scanned last wins,
                        // because Set overwrites.
                        this.Set(new ServiceRegistration(type, contract));
                    }
                }
            }
        }
    }
}
