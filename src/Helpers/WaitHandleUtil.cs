/*
 * Creates named events in the global namespace, so other sessions' processes can signal them.
 * Under Mono a named event is local to this process, so a chat in another process cannot signal
 * it there and the chat launcher's 10 s wait ends in UninstallStartChatFailed.
 */
using System.Threading;

namespace Installer.Core.Helpers
{
	public static class WaitHandleUtil
	{
		public static EventWaitHandle CreateGlobal(string name)
		{
			return new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\" + name);
		}
	}
}
