/*
 * Applies a filter chain to each event and hands every event that passes to each attached writer
 * in order. A Builder gathers filters, at least one writer and an optional exception handler, then
 * freezes them into arrays. Writer failures go to the handler, which lets the remaining writers
 * still run. With no handler set, they propagate to the caller.
 */
using System;
using System.Collections.Generic;

namespace TaldaTor.Toolbox.Logging
{
	/// <summary>
	/// Filters log events and passes them on to the attached writers.
	/// </summary>
	public sealed class LogProcessor : ILogProcessor
	{
		public sealed class Builder
		{
			private readonly List<ILogFilter> filters = new List<ILogFilter>();
			private readonly List<ILogWriter> writers = new List<ILogWriter>();
			private Action<Exception> exceptionHandler;

			internal Builder() {}

			public Builder AttachFilter(ILogFilter filter) {
				Check.NotNull(filter, nameof(filter));
				filters.Add(filter);
				return this;
			}

			public Builder AttachWriter(ILogWriter writer) {
				Check.NotNull(writer, nameof(writer));
				writers.Add(writer);
				return this;
			}

			/// <summary>
			/// A stream builder with neither a stream nor a text writer yields
			/// VoidLogWriter.Instance, which still counts toward the one-writer requirement.
			/// </summary>
			public Builder AttachWriter(StreamLogWriter.Builder writerBuilder) {
				Check.NotNull(writerBuilder, nameof(writerBuilder));
				AttachWriter(writerBuilder.Build());
				return this;
			}

			public Builder WithSilentExceptionHandler() {
				exceptionHandler = _ => CommonUtils.Noop();
				return this;
			}

			public Builder WithExceptionHandler(Action<Exception> handler) {
				Check.NotNull(handler, nameof(handler));
				exceptionHandler = handler;
				return this;
			}

			public LogProcessor Build() {
				if (writers.Count == 0) {
					throw new InvalidOperationException("No writers were attached");
				}
				// ToArray copies the lists, so later changes to this builder do not affect the
				// processor.
				return new LogProcessor(new LogFilterChain(filters.ToArray()), writers.ToArray(),
					exceptionHandler);
			}
		}

		public static Builder Create() {
			return new Builder();
		}

		private readonly LogFilterChain filterChain;
		private readonly IReadOnlyList<ILogWriter> writers;
		private readonly Action<Exception> exceptionHandler;

		private LogProcessor(LogFilterChain filterChain, IReadOnlyList<ILogWriter> writers,
			Action<Exception> exceptionHandler) {
			this.filterChain = filterChain;
			this.writers = writers;
			this.exceptionHandler = exceptionHandler;
		}

		public void Process(LogEvent e) {
			// When Filter returns false, the event is dropped before any writer sees it.
			if (!filterChain.Filter(e)) {
				return;
			}
			foreach (var writer in writers) {
				try {
					writer.Write(e);
				}
				catch (Exception ex) {
					if (exceptionHandler != null) {
						exceptionHandler(ex);
					} else {
						// Rethrowing here skips the writers after the failing one for this event.
						throw;
					}
				}
			}
		}

		public void Flush() {
			foreach (var writer in writers) {
				// There is no per-writer catch here or in Dispose: an exception from one writer
				// stops the loop and reaches the caller.
				writer.Flush();
			}
		}

		public void Dispose() {
			foreach (var writer in writers) {
				writer.Dispose();
			}
		}
	}
}
