/*
 * Lets an event through when its level is at or above the threshold and blocks lower levels,
 * relying on the numeric order of LogLevel values.
 */
namespace TaldaTor.Toolbox.Logging
{
    public sealed class LogLevelHighPassFilter : ILogFilter
    {
        private LogLevel level;

        public LogLevelHighPassFilter(LogLevel level)
        {
            this.level = level;
        }

        public LogEventFilterAction Filter(LogEvent e)
        {
            return e.Level < level ? LogEventFilterAction.Block : LogEventFilterAction.Pass;
        }
    }
}
