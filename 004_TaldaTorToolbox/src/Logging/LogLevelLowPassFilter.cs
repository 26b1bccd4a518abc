/*
 * Lets an event through when its level is at or below the threshold and blocks higher levels.
 * Paired with the high-pass filter, it keeps a band of levels.
 */
namespace TaldaTor.Toolbox.Logging
{
    public sealed class LogLevelLowPassFilter : ILogFilter
    {
        private LogLevel level;

        public LogLevelLowPassFilter(LogLevel level)
        {
            this.level = level;
        }

        public LogEventFilterAction Filter(LogEvent e)
        {
            return e.Level > level ? LogEventFilterAction.Block : LogEventFilterAction.Pass;
        }
    }
}
