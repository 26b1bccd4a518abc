/*
 * Immutable record of one log call: logger name, level, message, optional exception and the local
 * time at which the event object was created.
 */
using System;

namespace TaldaTor.Toolbox.Logging
{
    public class LogEvent
    {
        public string LoggerName { get; }
        public LogLevel Level { get; }
        public string Message { get; }
        public Exception Exception { get; }
        /// <summary>
        /// Set by the initializer when the object is built, not passed in.
        /// </summary>
        public DateTime Timestamp { get; } = DateTime.Now;

        /// <summary>
        /// Internal, so only code in this assembly creates events.
        /// </summary>
        internal LogEvent(string loggerName, LogLevel level, string message, Exception exception)
        {
            LoggerName = loggerName;
            Level = level;
            Message = message;
            Exception = exception;
        }
    }
}
