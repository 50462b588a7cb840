/*
 * The folders and files the installer keeps: its data folder under common application data with
 * the installer copy, the saved bundle and configuration, and the default product folder.
 */
using System;
using System.IO;

namespace Installer.Core.Helpers
{
	public static class ApplicationPathes
	{
		public const string Manufacture = "Dorvato";

		public static readonly string InstallerDataFolder = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Manufacture, "InstallerData");

		public static readonly string InstallerExpectedPath = Path.Combine(InstallerDataFolder, "installer.exe");

		public static readonly string BundleExpectedPath = Path.Combine(InstallerDataFolder, "bundle.xml");

		public static readonly string InstallerCurrentConfigPath = Path.Combine(InstallerDataFolder, "config.json");

		public static readonly string TempFolder = Path.GetTempPath();

		public static readonly string DefaultInstallationPath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Manufacture, "SylaTix");
	}
}
