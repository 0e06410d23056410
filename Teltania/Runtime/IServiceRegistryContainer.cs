/*
 * Container that accepts IServiceRegistry registrations through Set.
 */
namespace Teltania.Runtime
{
    public interface IServiceRegistryContainer
	{
		void Set(IServiceRegistry registry);
	}
}
