/*
 * Limits runs of consecutive identical events to maxCount: the first maxCount copies pass, and
 * later ones are blocked until a different event arrives.
 */
using System;

namespace TaldaTor.Toolbox.Logging
{
    public sealed class RepetitionLogFilter : ILogFilter
    {
        private LogEvent last;
        private readonly object locker = new object();
        private int count;
        private int maxCount;

        public RepetitionLogFilter(int maxCount)
        {
            if (maxCount <= 0)
            {
                throw new ArgumentException("Must be a positive value", nameof(maxCount));
            }
            this.maxCount = maxCount;
        }

        public LogEventFilterAction Filter(LogEvent e)
        {
            // The last event and its count are shared between callers, so each check and update
            // happens under the lock.
            lock (locker)
            {
                // Messages are compared by string value and exceptions by reference, and the
                // timestamp is ignored. Example with maxCount 2: e, e, e, f, e gives pass, pass,
                // block, pass, pass.
                if (last == null ||
                    last.LoggerName != e.LoggerName ||
                    last.Level != e.Level ||
                    last.Message != e.Message ||
                    last.Exception != e.Exception)
                {
                    last = e;
                    count = 1;
                    return LogEventFilterAction.Pass;
                }

                if (count >= maxCount)
                {
                    return LogEventFilterAction.Block;
                }

                count++;
                return LogEventFilterAction.Pass;
            }
        }
    }
}
