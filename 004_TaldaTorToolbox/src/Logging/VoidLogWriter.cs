namespace TaldaTor.Toolbox.Logging
{
	/// <summary>
	/// A log writer that does not produce any output (void).
	///
	/// All methods are thread-safe.
	/// </summary>
	public sealed class VoidLogWriter : ILogWriter
	{
		/// <summary>
		/// One shared instance. StreamLogWriter.Builder returns it when neither a stream nor a text
		/// writer was given.
		/// </summary>
		public static ILogWriter Instance { get; } = new VoidLogWriter();

		private VoidLogWriter() {} // Noop

		public void Write(LogEvent e) {
			CommonUtils.Noop();
		}

		public void Flush() {
			CommonUtils.Noop();
		}

		public void Dispose() {
			CommonUtils.Noop();
		}
	}
}
