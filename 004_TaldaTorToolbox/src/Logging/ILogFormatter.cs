namespace TaldaTor.Toolbox.Logging
{
	/// <summary>
	/// LogFormatter never returns null, but the writers skip a null result from other formatters.
	/// </summary>
	public interface ILogFormatter
	{
		/// <summary>
		/// Format provided log event and return a text string.
		/// </summary>
		string Format(LogEvent e);
	}
}
