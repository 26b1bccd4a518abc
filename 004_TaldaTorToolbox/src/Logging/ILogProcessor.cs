/*
 * Contract for a disposable stage that receives log events and can flush.
 */
using System;

namespace TaldaTor.Toolbox.Logging
{
	public interface ILogProcessor : IDisposable
	{
		void Process(LogEvent e);
		void Flush();
	}
}
