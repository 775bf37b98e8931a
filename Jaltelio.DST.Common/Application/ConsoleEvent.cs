/*
 * Console control events, numbered from zero; LogOff is pinned to 5, so Shutdown is 6, and Close
 * stays at 2.
 */
namespace Jaltelio.DST.Application
{
	public enum ConsoleEvent
	{
		Ctrl_C, Ctrl_Break, Close, LogOff = 5, Shutdown
	}
}
