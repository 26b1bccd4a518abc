/*
 * Per-name entry point that turns a level and message into a LogEvent. It checks the event against
 * the factory's filter chain and hands it to each processor in order. Processor failures go to the
 * exception handler when one is set; otherwise they surface as a LogException.
 */
using System;
using System.Collections.Generic;

namespace TaldaTor.Toolbox.Logging
{
	/// <summary>
	/// Common facade for event logging, with multiple levels, formatting options and writing options.
	/// </summary>
	public sealed class Logger
	{
		private readonly string name;
		private readonly LogFilterChain filterChain;
		private readonly IReadOnlyList<ILogProcessor> processors;
		private readonly Action<Exception> exceptionHandler;

		internal Logger(string name, LogFilterChain filterChain, IReadOnlyList<ILogProcessor> processors, Action<Exception> exceptionHandler) {
			this.name = name;
			this.filterChain = filterChain;
			this.processors = processors;
			this.exceptionHandler = exceptionHandler;
		}

		public void Trace(string message, Exception exception = null) {
			Write(LogLevel.Trace, message, exception);
		}

		public void Debug(string message, Exception exception = null) {
			Write(LogLevel.Debug, message, exception);
		}

		public void Info(string message, Exception exception = null) {
			Write(LogLevel.Info, message, exception);
		}

		public void Warn(string message, Exception exception = null) {
			Write(LogLevel.Warn, message, exception);
		}

		public void Error(string message, Exception exception = null) {
			Write(LogLevel.Error, message, exception);
		}

		private void Write(LogLevel level, string message, Exception exception) {
			if (message == null) {
				// A null message is rejected; an empty one is allowed.
				throw new ArgumentNullException(nameof(message));
			}

			var e = new LogEvent(name, level, message, exception);
			if (!filterChain.Filter(e)) {
				return;
			}

			foreach (var processor in processors) {
				try {
					// A LogProcessor without its own handler rethrows writer errors, and they
					// arrive here.
					processor.Process(e);
				}
				catch (Exception ex) {
					if (exceptionHandler != null) {
						exceptionHandler(ex);
					} else {
						if (!(ex is LogException)) {
							// An existing LogException is rethrown unchanged rather than wrapped
							// twice. Either way, the processors after the failing one do not see
							// this event.
							throw new LogException("Faild to process a log event", ex);
						} else {
							throw;
						}
					}
				}
			}
		}
	}
}
