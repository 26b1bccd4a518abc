namespace TaldaTor.Toolbox.Logging
{
	public interface ILogFilter
	{
		/// <summary>
		/// Determine whether the message will pass through.
		/// </summary>
		LogEventFilterAction Filter(LogEvent e);
	}

	/// <summary>
	/// Block is zero, so a default value blocks the event.
	/// </summary>
	public enum LogEventFilterAction
	{
		Block = 0x00,
		Pass = 0x01,
	}
}
