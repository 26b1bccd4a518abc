/*
 * Severity levels, numbered from Trace at 0 up to Error at 4.
 */
namespace TaldaTor.Toolbox.Logging
{
	public enum LogLevel
	{
		Trace = 0,
		Debug = 1,
		Info = 2,
		Warn = 3,
		Error = 4,
	}
}
