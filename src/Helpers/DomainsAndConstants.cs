/*
 * The tracking server's host and the fixed product and step names sent with every statistic. The
 * host can be pointed elsewhere through the INSTALLER_STAT_DOMAIN environment variable.
 */
using System;

namespace Installer.Core.Helpers
{
	public static class DomainsAndConstants
	{
		public static string StatDomain =>
			Environment.GetEnvironmentVariable("INSTALLER_STAT_DOMAIN") ?? "stat.sylatix.example";

		public const string StatProductId = "SylaTixInstaller";

		public const string StatInstallerStepName = "Installer";
	}
}
