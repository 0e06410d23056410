/*
 * Log entry kinds with fixed values, Debug 0 through Rich 4.
 */
namespace Teltania.Logging
{
	public enum LogType
	{
        Debug = 0,
		Warning = 1,
		Error = 2,
		Information = 3,
        Rich = 4
    }
}
