/*
 * Creates named events in the global namespace, so other sessions' processes can signal them.
 * Mono has no named events; there the event is local to this process.
 */
using System.ComponentModel;
using System.Threading;

namespace Installer.Core.Helpers
{
	public static class WaitHandleUtil
	{
		public static EventWaitHandle CreateGlobal(string name)
		{
			try
			{
				return new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\" + name);
			}
			catch (Win32Exception)
			{
				return new EventWaitHandle(false, EventResetMode.ManualReset);
			}
		}
	}
}
