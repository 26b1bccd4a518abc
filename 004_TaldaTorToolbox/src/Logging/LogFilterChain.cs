/*
 * Runs a list of filters over an event in order and lets it through only if none of them blocks
 * it.
 */
using System.Collections.Generic;

namespace TaldaTor.Toolbox.Logging
{
    internal sealed class LogFilterChain
    {
        private IReadOnlyList<ILogFilter> filters;

        public LogFilterChain(IReadOnlyList<ILogFilter> filters)
        {
            this.filters = filters;
        }

        public bool Filter(LogEvent e)
        {
            // Stops at the first Block, so later filters, stateful ones included, never see that
            // event. An empty list passes everything.
            foreach (var filter in filters)
            {
                if (filter.Filter(e) == LogEventFilterAction.Block)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
