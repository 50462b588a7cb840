/*
 * Calls into Windows Installer (msi.dll): the installer's own UI is switched off and progress
 * records go to an external handler as parsed messages.
 */
using System;
using System.Runtime.InteropServices;

namespace InstallManager.Msi
{
	internal static class MsiInterop
	{
		private const int InstallUiLevelNone = 2;
		private const uint InstallLogModeProgress = 1 << 10;
		private const uint InstallMessageProgress = 0x0A000000;
		private const int IdOk = 1;
		private const int IdCancel = 2;

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int InstallUiHandler(IntPtr context, uint messageType, string message);

		[DllImport("msi.dll")]
		private static extern int MsiSetInternalUI(int uiLevel, IntPtr window);

		[DllImport("msi.dll")]
		private static extern IntPtr MsiSetExternalUI(InstallUiHandler handler, uint messageFilter, IntPtr context);

		[DllImport("msi.dll")]
		private static extern uint MsiInstallProduct(string packagePath, string commandLine);

		/// <summary>
		/// Runs one install or removal; onProgress receives each progress record and returns
		/// false to cancel. Gives the Windows Installer error code.
		/// </summary>
		public static uint InstallProduct(string packagePath, string commandLine, Func<MsiProgressMessage, bool> onProgress)
		{
			InstallUiHandler handler = (context, messageType, message) =>
			{
				if ((messageType & 0xFF000000) != InstallMessageProgress)
					return 0;
				return onProgress(new MsiProgressMessage(message)) ? IdOk : IdCancel;
			};
			MsiSetInternalUI(InstallUiLevelNone, IntPtr.Zero);
			MsiSetExternalUI(handler, InstallLogModeProgress, IntPtr.Zero);
			try
			{
				return MsiInstallProduct(packagePath, commandLine);
			}
			finally
			{
				MsiSetExternalUI(null, 0, IntPtr.Zero);
				GC.KeepAlive(handler);
			}
		}
	}
}
