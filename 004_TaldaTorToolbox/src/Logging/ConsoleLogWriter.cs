/*
 * Sends each log event, rendered by an ILogFormatter, as one line to standard output or standard
 * error. The Create overloads target Console.Out and the CreateError overloads target
 * Console.Error. Both turn a formatter builder into a formatter and fall back to
 * LogFormatter.Default. Nothing is buffered or owned here, so Flush and Dispose do nothing and the
 * console streams stay open.
 */
using System;
using System.IO;

// ReSharper disable AccessToModifiedClosure
namespace TaldaTor.Toolbox.Logging
{
	/// <summary>
	/// Will write the event to StdOut or StdErr.
	/// </summary>
	public sealed class ConsoleLogWriter : ILogWriter
	{
		public static ConsoleLogWriter Create() {
			return Create(LogFormatter.Default);
		}

		public static ConsoleLogWriter Create(LogFormatter.IBuilder formatterBuilder) {
			Check.NotNull(formatterBuilder, nameof(formatterBuilder));
			return Create(formatterBuilder.Build());
		}

		public static ConsoleLogWriter Create(ILogFormatter formatter) {
			Check.NotNull(formatter, nameof(formatter));
			// Console.Out is read once, at creation, so a later Console.SetOut does not redirect
			// an existing writer.
			return new ConsoleLogWriter(formatter, Console.Out);
		}

		public static ConsoleLogWriter CreateError() {
			return CreateError(LogFormatter.Default);
		}

		public static ConsoleLogWriter CreateError(LogFormatter.IBuilder formatterBuilder) {
			Check.NotNull(formatterBuilder, nameof(formatterBuilder));
			return CreateError(formatterBuilder.Build());
		}

		public static ConsoleLogWriter CreateError(ILogFormatter formatter) {
			Check.NotNull(formatter, nameof(formatter));
			return new ConsoleLogWriter(formatter, Console.Error);
		}

		private readonly ILogFormatter formatter;
		private readonly TextWriter writer;

		private ConsoleLogWriter(ILogFormatter formatter, TextWriter writer) {
			this.formatter = formatter;
			this.writer = writer;
		}

		public void Write(LogEvent e) {
			var message = formatter.Format(e);
			// A formatter may return null to suppress an event; no empty line is written then.
			if (message == null) {
				return;
			}

			writer.WriteLine(message);
		}

		public void Dispose() {
			CommonUtils.Noop();
		}

		public void Flush() {
			CommonUtils.Noop();
		}
	}
}
