/*
 * Builds a text formatter from an ordered list of parts, each rendering one piece of a log event.
 * A fluent Builder collects the parts: a call such as Timestamp() or Message() returns a part
 * builder, and And(spacer) attaches that part, plus an optional spacer text part, to the root
 * builder and returns the root. Build on either builder freezes a copy of the list into a
 * LogFormatter. Its Format concatenates each part's output in order and skips nulls. Transformable
 * part builders let one string function post-process their part's text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

// ReSharper disable StaticMemberInGenericType

namespace TaldaTor.Toolbox.Logging
{
	/// <summary>
	/// Formats a log event into a text string.
	/// </summary>
	public sealed class LogFormatter : ILogFormatter
	{
		public sealed class Builder : IBuilder
		{
			private readonly List<Part> parts = new List<Part>();

			internal void AttachPart(Part part) {
				parts.Add(part);
			}

			public CustomPartBuilder Custom(Part part) {
				return new CustomPartBuilder(this, part);
			}

			public TextPartBuilder Text(string text) {
				return new TextPartBuilder(this, text);
			}

			public TimestampPartBuilder Timestamp(string format = "yyyy.MM.dd, HH:mm:ss") {
				return new TimestampPartBuilder(this, format);
			}

			public LogLevelPartBuilder LogLevel() {
				return new LogLevelPartBuilder(this);
			}

			public LoggerNamePartBuilder LoggerName() {
				return new LoggerNamePartBuilder(this);
			}

			public MessagePartBuilder Message() {
				return new MessagePartBuilder(this);
			}

			public ExceptionPartBuilder Exception() {
				return new ExceptionPartBuilder(this);
			}

			public ILogFormatter Build() {
				// ToList copies the list, so parts attached after Build do not change a formatter
				// already built.
				return new LogFormatter(parts.ToList());
			}
		}

		public interface IBuilder
		{
			ILogFormatter Build();
		}

		public abstract class Part
		{
			protected abstract string Format(LogEvent e);

			/// <summary>
			/// Only TransformablePartBuilder.DecoratePart sets this; while it is null the part's
			/// text is used unchanged.
			/// </summary>
			internal Func<string, string> Transform { private get; set; }

			public string FormatAndTransform(LogEvent e) {
				string text = Format(e);
				// A transform also receives null when the part has no text, and the default
				// exception transform relies on that.
				return Transform == null ? text : Transform(text);
			}
		}

		private class TextPart : Part
		{
			private readonly string text;

			public TextPart(string text) {
				this.text = text;
			}

			protected override string Format(LogEvent e) {
				return text;
			}
		}

		public abstract class PartBuilder : IBuilder
		{
			private readonly Builder root;

			internal PartBuilder(Builder root) {
				this.root = root;
			}

			protected abstract Part BuildPart();

			/// <summary>
			/// Builds the part, lets subclasses decorate it, then appends it and, unless spacer is
			/// null, a text part holding the spacer. With the default spacer, Message().And() adds
			/// the message part followed by a single space.
			/// </summary>
			public Builder And(string spacer = " ") {
				var part = DecoratePart(BuildPart());

				root.AttachPart(part);
				if (spacer != null) {
					root.AttachPart(new TextPart(spacer));
				}

				return root;
			}

			public ILogFormatter Build() {
				// A null spacer keeps a trailing separator off the last part before the whole
				// formatter is built.
				return And(null).Build();
			}

			protected virtual Part DecoratePart(Part part) {
				return part;
			}
		}

		public abstract class TransformablePartBuilder<T> : PartBuilder where T : TransformablePartBuilder<T>
		{
			private Func<string, string> transform;

			internal TransformablePartBuilder(Builder root) : base(root) {}

			public T Transform(Func<string, string> transform) {
				// Only one transform is allowed per part builder; a second call throws instead of
				// replacing the first.
				if (this.transform != null) {
					throw new InvalidOperationException("Transorm was already applied to this part");
				}
				this.transform = transform ?? throw new ArgumentNullException(nameof(transform));
				// The self-referencing type parameter keeps the concrete builder type through
				// chained calls, so And and Build stay reachable after Transform.
				return (T)this;
			}

			protected override Part DecoratePart(Part part) {
				// This is assigned even when no transform was set, and the part then keeps a null
				// transform.
				part.Transform = transform;
				return base.DecoratePart(part);
			}
		}

		public sealed class CustomPartBuilder : PartBuilder
		{
			private readonly Part part;

			internal CustomPartBuilder(Builder root, Part part) : base(root) {
				this.part = part ?? throw new ArgumentNullException(nameof(part));
			}

			protected override Part BuildPart() {
				return part;
			}
		}

		public sealed class TextPartBuilder : PartBuilder
		{
			private readonly string text;

			internal TextPartBuilder(Builder root, string text) : base(root) {
				this.text = text ?? throw new ArgumentNullException(nameof(text));
			}

			protected override Part BuildPart() {
				return new TextPart(text);
			}
		}

		public sealed class TimestampPartBuilder : TransformablePartBuilder<TimestampPartBuilder>
		{
			private class Formatter : Part
			{
				private readonly string format;

				public Formatter(string format) {
					this.format = format;
				}

				protected override string Format(LogEvent e) {
					return e.Timestamp.ToString(format);
				}
			}

			private readonly string format;

			internal TimestampPartBuilder(Builder root, string format) : base(root) {
				this.format = format ?? throw new ArgumentNullException(nameof(format));
			}

			protected override Part BuildPart() {
				return new Formatter(format);
			}
		}

		public sealed class LogLevelPartBuilder : TransformablePartBuilder<LogLevelPartBuilder>
		{
			private class Formatter : Part
			{
				protected override string Format(LogEvent e) {
					// Yields the enum name as text, for example "Warn" for LogLevel.Warn.
					return e.Level.ToString();
				}
			}

			internal LogLevelPartBuilder(Builder root) : base(root) {}

			protected override Part BuildPart() {
				return new Formatter();
			}
		}

		public sealed class LoggerNamePartBuilder : TransformablePartBuilder<LoggerNamePartBuilder>
		{
			private class Formatter : Part
			{
				protected override string Format(LogEvent e) {
					return e.LoggerName;
				}
			}

			internal LoggerNamePartBuilder(Builder root) : base(root) {}

			protected override Part BuildPart() {
				return new Formatter();
			}
		}

		public sealed class MessagePartBuilder : TransformablePartBuilder<MessagePartBuilder>
		{
			private class Formatter : Part
			{
				protected override string Format(LogEvent e) {
					return e.Message;
				}
			}

			internal MessagePartBuilder(Builder root) : base(root) {}

			protected override Part BuildPart() {
				return new Formatter();
			}
		}

		public sealed class ExceptionPartBuilder : TransformablePartBuilder<ExceptionPartBuilder>
		{
			private class Formatter : Part
			{
				protected override string Format(LogEvent e) {
					// Null when the event has no exception, so Format appends nothing for this
					// part.
					return e.Exception?.ToString();
				}
			}

			internal ExceptionPartBuilder(Builder root) : base(root) {}

			protected override Part BuildPart() {
				return new Formatter();
			}
		}

		public static Builder Create() {
			return new Builder();
		}

		public static ILogFormatter Default
		{
			get
			{
				// Each read builds a new formatter. It renders the timestamp, a space, the
				// bracketed level, a space, the logger name, ": ", the message, and then the
				// exception on a following line if there is one.
				return Create()
					.Timestamp()
					.And(" ")
					.LogLevel()
					.Transform(
						it => {
							// Upper-cases the level name and pads it to five characters so levels
							// line up: Info becomes "[INFO ]", Warn becomes "[WARN ]" and Error
							// becomes "[ERROR]".
							return $"[{it.ToUpper().PadRight(5)}]";
						}
					)
					.And(" ")
					.LoggerName()
					.And(": ")
					.Message()
					.And(null)
					.Exception()
					.Transform(
						it => {
							// Returning null for a missing exception leaves no trailing newline.
							// Otherwise the exception text goes through CommonUtils.Let with a
							// lambda that prefixes a newline.
							return it == null
								? null
								: CommonUtils.Let(it, text => $"\n{text}");
						}
					)
					.Build();
			}
		}

		private readonly IReadOnlyList<Part> parts;

		private LogFormatter(IReadOnlyList<Part> parts) {
			this.parts = parts;
		}

		public string Format(LogEvent e) {
			var builder = new StringBuilder(128);
			foreach (var part in parts) {
				var text = part.FormatAndTransform(e);
				// The result is never null, though it is empty when every part yields null or
				// empty text.
				if (text != null) builder.Append(text);
			}
			return builder.ToString();
		}
	}
}
