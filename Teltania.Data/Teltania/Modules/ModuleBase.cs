namespace Teltania.Modules
{
	/// <summary>
	/// Base of the framework's modules.
	/// </summary>
	public abstract class ModuleBase
	{
	}
}
