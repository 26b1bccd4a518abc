/*
 * Contract for a disposable sink that writes log events and can flush.
 */
using System;

namespace TaldaTor.Toolbox.Logging
{
	public interface ILogWriter : IDisposable
	{
		void Write(LogEvent e);
		void Flush();
	}
}
