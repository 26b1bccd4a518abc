/*
 * Writes formatted log events as lines to a stream, wrapped in a StreamWriter with a chosen
 * encoding, or to a caller-supplied TextWriter. The Builder accepts one of the two targets, a
 * formatter that defaults to LogFormatter.Default, and an auto-flush flag. With no target, it
 * returns VoidLogWriter.Instance. Writes and flushes lock on the underlying stream or writer.
 * FileStreamHelper opens file streams for appending, for overwriting, or for rotating through a
 * numbered set of paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

// ReSharper disable AccessToModifiedClosure
namespace TaldaTor.Toolbox.Logging
{
	/// <summary>
	/// Writes formatted log events to a stream or a text writer.
	/// </summary>
	public sealed class StreamLogWriter : ILogWriter
	{
		public sealed class Builder
		{
			private ILogFormatter formatter = LogFormatter.Default;
			private Stream stream;
			private Encoding encoding;
			private TextWriter writer;
			private bool autoFlush;

			internal Builder() {}

			/// <summary>Uses UTF8 encoding.</summary>
			public Builder WithStream(Stream stream) {
				return WithStream(stream, Encoding.UTF8);
			}

			public Builder WithStream(Stream stream, Encoding encoding) {
				Check.NotNull(encoding, nameof(encoding));
				// A stream and a text writer are exclusive: binding one after the other throws. A
				// null stream or writer is ignored and leaves the builder unchanged.
				if (writer != null) {
					throw new InvalidOperationException("A text writer was already bound to this builder");
				}
				if (stream != null) {
					this.stream = stream;
					this.encoding = encoding;
				}
				return this;
			}

			public Builder WithTextWriter(TextWriter writer) {
				if (stream != null) {
					throw new InvalidOperationException("A stream was already bound to this builder");
				}
				if (writer != null) {
					this.writer = writer;
				}
				return this;
			}

			public Builder WithFormatter(LogFormatter.IBuilder formatterBuilder) {
				Check.NotNull(formatterBuilder, nameof(formatterBuilder));
				return WithFormatter(formatterBuilder.Build());
			}

			public Builder WithFormatter(ILogFormatter formatter) {
				Check.NotNull(formatter, nameof(formatter));
				this.formatter = formatter;
				return this;
			}

			public Builder WithAutoFlushEnabled(bool enabled) {
				autoFlush = enabled;
				return this;
			}

			public ILogWriter Build() {
				// The stream is checked first, though the binding checks mean at most one target
				// is set.
				if (stream != null) {
					return new StreamLogWriter(formatter, stream, encoding, autoFlush);
				}
				if (writer != null) {
					return new StreamLogWriter(formatter, writer, autoFlush);
				}
				return VoidLogWriter.Instance;
			}
		}

		public static Builder Create() {
			return new Builder();
		}

		private readonly object locker;
		private readonly ILogFormatter formatter;
		private readonly TextWriter writer;
		private readonly bool autoFlush;

		private StreamLogWriter(ILogFormatter formatter, Stream stream, Encoding encoding, bool autoFlush) {
			this.formatter = formatter;
			// This StreamWriter is created and owned here, so disposing it in Dispose also closes
			// the stream.
			this.writer = new StreamWriter(stream, encoding);
			this.autoFlush = autoFlush;
			// Locking on the stream rather than the private StreamWriter serializes writers built
			// over the same stream object.
			locker = stream;
		}

		private StreamLogWriter(ILogFormatter formatter, TextWriter writer, bool autoFlush) {
			this.formatter = formatter;
			this.writer = writer;
			this.autoFlush = autoFlush;
			locker = writer;
		}

		public void Write(LogEvent e) {
			// Formatting runs outside the lock, so only the write and the optional flush are
			// serialized.
			var message = formatter.Format(e);
			if (message == null) {
				return;
			}

			lock (locker) {
				writer.WriteLine(message);
				if (autoFlush) {
					// Without auto-flush, lines may stay in the writer's buffer until Flush or
					// Dispose.
					writer.Flush();
				}
			}
		}

		public void Flush() {
			lock (locker) {
				writer.Flush();
			}
		}

		public void Dispose() {
			// When built with WithTextWriter, this disposes the caller's TextWriter too.
			writer.Dispose();
		}
	}

	public static class FileStreamHelper
	{
		public static Stream Appending(string filename) {
			Check.NotNull(filename);
			return Appending(new FileInfo(filename));
		}

		public static Stream Appending(FileInfo file) {
			Check.NotNull(file);
			// FileShare.Read lets other processes read the log while it is open for writing.
			return file.Open(FileMode.Append, FileAccess.Write, FileShare.Read);
		}

		public static Stream Overwriting(string filename) {
			Check.NotNull(filename);
			return Overwriting(new FileInfo(filename));
		}

		public static Stream Overwriting(FileInfo file) {
			Check.NotNull(file);
			// FileMode.Create truncates an existing file or creates a new one.
			return file.Open(FileMode.Create, FileAccess.Write, FileShare.Read);
		}

		public static Stream Incrementing(string prefix, int count, string postfix = "") {
			Check.NotNull(prefix);
			Check.NotNull(postfix);
			if (count < 1) {
				throw new ArgumentException("Must be a positive integer", nameof(count));
			}

			var paths = new List<string>();
			for (var i = 0; i < count; i++) {
				// With prefix "app", count 3 and postfix ".log", this gives app0.log, app1.log and
				// app2.log.
				paths.Add($"{prefix}{i}{postfix}");
			}
			return Incrementing(paths);
		}

		public static Stream Incrementing(IEnumerable<string> paths) {
			Check.NotNull(paths);
			var files = paths.ToList();
			if (files.Count < 1) {
				throw new ArgumentException("Not enough paths provided", nameof(paths));
			}

			// Find first truly-available file or backup to the last file if not possible
			var target = 0;
			// Picks the first path with no existing file: if app0 exists and app1 does not, app1
			// is opened.
			for (; target < files.Count; target++) {
				if (!File.Exists(files[target])) {
					break;
				}
			}

			// Rotate if needed
			if (target == files.Count) {
				for (var i = 1; i < files.Count; i++) {
					// Moves files[i] onto files[i - 1] and removes files[i]; files[i - 1] is deleted
					// first, as a move needs a free destination. With app0..app2 all present: app1
					// goes to app0, app2 goes to app1, and app2 is then free. With a single path no move happens and that file is
					// overwritten.
					File.Delete(files[i - 1]);
					File.Move(files[i], files[i - 1]);
				}
				target = files.Count - 1;
			}

			// Affect the last truly-available file
			return Overwriting(files[target]);
		}
	}
}
