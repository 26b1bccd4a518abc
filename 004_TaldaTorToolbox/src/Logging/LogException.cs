/*
 * Logger throws this type to wrap processor failures when no exception handler is set.
 */
using System;

namespace TaldaTor.Toolbox.Logging
{
	public sealed class LogException : Exception
	{
		public LogException() {}
		public LogException(string message) : base(message) {}
		public LogException(string message, Exception innerException) : base(message, innerException) {}
	}
}
