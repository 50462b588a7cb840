/*
 * Tells whether the operating system verifies SHA-2 signed drivers, which Windows does from
 * version 6.2 (Windows 8) on.
 */
using System;

namespace Installer.Core.Helpers
{
	public static class DriverChecker
	{
		private static readonly Version FirstSha2Version = new Version(6, 2);

		public static bool CanSupportSha2()
		{
			return Environment.OSVersion.Version >= FirstSha2Version;
		}
	}
}
