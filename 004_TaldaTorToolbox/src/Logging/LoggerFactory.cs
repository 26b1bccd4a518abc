/*
 * Creates named Logger instances that share one filter chain, one set of processors and one
 * exception handler, all fixed when the factory is built. Loggers come from a cache whose value
 * provider constructs them, and a lock serializes access to that cache. Flush and Dispose reach
 * every processor and swallow its errors. An optional shutdown hook calls Dispose at process exit
 * and Flush on an unhandled exception.
 */
using System;
using System.Collections.Generic;

namespace TaldaTor.Toolbox.Logging
{
	/// <summary>
	/// Factory instance creation, global event logging configuration.
	/// </summary>
	public sealed class LoggerFactory : IDisposable
	{
		public sealed class Builder
		{
			private bool shutdownHookEnabled;
			private readonly List<ILogFilter> filters = new List<ILogFilter>();
			private readonly List<ILogProcessor> processors = new List<ILogProcessor>();
			private Action<Exception> exceptionHandler;

			internal Builder() {}

			public Builder WithShutdownHookEnabled(bool enabled) {
				shutdownHookEnabled = enabled;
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

			public Builder AttachFilter(ILogFilter filter) {
				Check.NotNull(filter, nameof(filter));
				filters.Add(filter);
				return this;
			}

			public Builder AttachProcessor(ILogProcessor processor) {
				Check.NotNull(processor, nameof(processor));
				processors.Add(processor);
				return this;
			}

			public Builder AttachProcessor(LogProcessor.Builder processorBuilder) {
				Check.NotNull(processorBuilder, nameof(processorBuilder));
				AttachProcessor(processorBuilder.Build());
				return this;
			}

			public LoggerFactory Build() {
				var factory = new LoggerFactory(new LogFilterChain(filters.ToArray()), processors.ToArray(),
					exceptionHandler);
				if (shutdownHookEnabled) {
					// The hooks capture this factory, so it stays reachable from the AppDomain
					// events for the life of the process.
					AppDomain.CurrentDomain.ProcessExit += (sender, args) => factory.Dispose();
					AppDomain.CurrentDomain.UnhandledException += (sender, args) => factory.Flush();
				}
				return factory;
			}
		}

		public static Builder Create() {
			return new Builder();
		}

		/// <summary>
		/// Uses a version of LogProcessor with the console writer according to LogFormatter's default.
		/// </summary>
		public static LoggerFactory Default {
			get {
				// Each read builds a new factory, processor and console writer. With no handler
				// set, writer failures reach callers as LogException.
				return Create()
					.AttachProcessor(LogProcessor.Create()
						.AttachWriter(ConsoleLogWriter.Create())
					)
					.Build();
			}
		}

		private readonly IReadOnlyList<ILogProcessor> processors;
		private readonly Cache<string, Logger> cache = new Cache<string, Logger>();

		private LoggerFactory(LogFilterChain filterChain, IReadOnlyList<ILogProcessor> processors,
			Action<Exception> exceptionHandler) {
			this.processors = processors;
			// Every logger built here shares the same filter chain, processors and handler; only
			// the name differs.
			cache.ValueProvider = name => new Logger(name, filterChain, processors, exceptionHandler);
		}

		/// <summary>
		/// Retrieves the logger named "Default".
		/// </summary>
		public Logger GetDefault() {
			lock (cache) {
				// Uses the same key as Get("Default").
				return cache.GetOrUpdate("Default");
			}
		}

		/// <summary>
		/// Retrieves a logger by its trimmed name.
		/// </summary>
		public Logger Get(string name) {
			if (name == null) {
				throw new ArgumentNullException(nameof(name));
			}
			// Trimming makes " app " and "app" the same key. A name of only whitespace trims to
			// empty and is rejected.
			name = name.Trim();
			if (name.Length == 0) {
				throw new ArgumentException("Logger name must not be blank or empty");
			}
			lock (cache) {
				return cache.GetOrUpdate(name);
			}
		}

		public void Flush() {
			foreach (var processor in processors) {
				try {
					// Errors are swallowed so that one failing processor does not stop the rest
					// from flushing.
					processor.Flush();
				}
				catch {}
			}
		}

		public void Dispose() {
			foreach (var processor in processors) {
				try {
					// Errors are swallowed so that one failing processor does not stop the rest
					// from being disposed.
					processor.Dispose();
				}
				catch {}
			}
		}
	}
}
