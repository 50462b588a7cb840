/*
 * Builds the fixed substep names that go to the tracking server. Static methods add a product or
 * component name to a fixed prefix. Static fields hold whole names for installer modes, overall
 * install and repair outcomes, and screen and button events. StatReporter takes any of these
 * strings as its substep value, so the text here is exactly what appears in the track URL, and
 * changing a value changes what the server receives.
 */
namespace Installer.Core.StatReporter
{
    public static class Stat
    {
        /// <summary>
        /// Each per-name method joins a prefix and the name with an underscore, so
        /// Product_ShouldBeInstalled("Foo") returns "Product_ShouldBeInstalled_Foo". string.Format
        /// writes a null name as empty, so a null name gives the prefix followed by a bare
        /// underscore.
        /// </summary>
        public static string Product_ShouldBeInstalled(string name) { return string.Format("Product_ShouldBeInstalled_{0}", name); }
        public static string Product_NotNeeded(string name) { return string.Format("Product_NotNeeded_{0}", name); }

        /// <summary>
        /// Prerequisites use their own prefix, so the server can tell them apart from products of
        /// the same name: Prerequisite_NotNeeded("Foo") returns "Prerequisite_NotNeeded_Foo".
        /// </summary>
        public static string Prerequisite_ShouldBeInstalled(string name) { return string.Format("Prerequisite_ShouldBeInstalled_{0}", name); }
        public static string Prerequisite_NotNeeded(string name)       { return string.Format("Prerequisite_NotNeeded_{0}", name); }
        
        /// <summary>
        /// OfferAccepted("Foo") returns "OfferAccepted_Foo"; the skipped variant uses its prefix as
        /// written.
        /// </summary>
        public static string OfferAccepted(string name) { return string.Format("OfferAccepted_{0}", name); }
        public static string OfferSkiped(string name)   { return string.Format("OfferSkiped_{0}", name); }

        /// <summary>
        /// The sent prefixes are shorter than the method names: DownloadComponentStarted("Foo")
        /// returns "Download_Started_Foo" and InstallComponentFailed("Foo") returns
        /// "Install_Failed_Foo".
        /// </summary>
        public static string DownloadComponentStarted(string name)  { return string.Format("Download_Started_{0}", name); }
        public static string DownloadComponentFinished(string name) { return string.Format("Download_Finished_{0}", name); }
        public static string DownloadComponentFailed(string name)   { return string.Format("Download_Failed_{0}", name); }

        public static string InstallComponentStarted(string name)  { return string.Format("Install_Started_{0}", name); }
        public static string InstallComponentFinished(string name) { return string.Format("Install_Finished_{0}", name); }
        public static string InstallComponentFailed(string name)   { return string.Format("Install_Failed_{0}", name); }

        /// <summary>
        /// Per-product update names, for example UpdateFailed("Foo") returns "UpdateFailed_Foo".
        /// </summary>
        public static string UpdateStart(string name)    { return string.Format("UpdateStart_{0}", name); }
        public static string UpdateFinish(string name)   { return string.Format("UpdateFinish_{0}", name); }
        public static string UpdateFailed(string name)   { return string.Format("UpdateFailed_{0}", name); }

        public static string UninstallStart(string name)    { return string.Format("UninstallStart_{0}", name); }
        /// <summary>
        /// The prefix is UninstallFinish rather than the method's name, so UninstallFinished("Foo")
        /// returns "UninstallFinish_Foo".
        /// </summary>
        public static string UninstallFinished(string name)   { return string.Format("UninstallFinish_{0}", name); }
        public static string UninstallFailed(string name)   { return string.Format("UninstallFailed_{0}", name); }


        /// <summary>
        /// One fixed name for each mode the installer can start in: install, update, uninstall and
        /// hard remove.
        /// </summary>
        public static readonly string InstallerInit_Install = "InstallerInit_Install";
        public static readonly string InstallerInit_Update = "InstallerInit_Update";
        public static readonly string InstallerInit_Uninstall = "InstallerInit_Uninstall";
        public static readonly string InstallerInit_HardRemove = "InstallerInit_HardRemove";

        /// <summary>
        /// Fixed names with no product suffix, unlike the per-product Update and Uninstall methods
        /// above.
        /// </summary>
        public static readonly string Uninstall_Hard = "Uninstall_Hard";
        public static readonly string Update_Hard = "Update_Hard";
        public static readonly string RefInstall = "RefInstall";

        /// <summary>
        /// Whole-run install outcomes, with no product name attached: start, finish, failure and
        /// cancellation.
        /// </summary>
        public static readonly string InstallStart  = "InstallStart";
        public static readonly string InstallFinish = "InstallFinish";
        public static readonly string InstallFailed = "InstallFailed";
        public static readonly string InstallCancel = "InstallCancel";

        /// <summary>
        /// The repair outcomes mirror the four install outcome names above.
        /// </summary>
        public static string RepairStart = "RepairStart";
        public static string RepairFinish = "RepairFinish";
        public static string RepairFailed = "RepairFailed";
        public static string RepairCancel = "RepairCancel";

        public static readonly string Uninstall    = "Uninstall";

        /* ------------   ui stat constants   -------------- */

        public static readonly string InstallerCrashed = "InstallerCrashed";

        /// <summary>
        /// Most UI values carry an "Installer" prefix that the field name leaves out, so
        /// WelcomeScreenShown sends "InstallerWelcomeScreenShown".
        /// </summary>
        public static readonly string WelcomeScreenShown      = "InstallerWelcomeScreenShown";
        public static readonly string WelcomeScreenCloseClick = "InstallerWelcomeScreenCloseClick";
        public static readonly string WelcomeScreenStartClick = "InstallerWelcomeScreenStartClick";

        public static readonly string EulaAndPrivacyShown      = "InstallerEulaAndPrivacyShown";
        public static readonly string EulaAndPrivacyCloseClick = "InstallerEulaAndPrivacyCloseClick";
        public static readonly string EulaAndPrivacyAgreeClick = "InstallerEulaAndPrivacyAgreeClick";

        public static readonly string SelectFolderScreenShown      = "InstallerSelectFolderScreenShown";
        public static readonly string SelectFolderScreenCloseClick = "InstallerSelectFolderScreenCloseClick";
        public static readonly string SelectFolderScreenNextClick  = "InstallerSelectFolderScreenNextClick";

        /// <summary>
        /// Sent exactly as written, without the "Installer" prefix that the nearby screen names
        /// carry.
        /// </summary>
        public static readonly string ForbidDesktopShortcut = "ForbidDesktopShortcut";

        public static readonly string InstallerForbidFirefoxClosing = "InstallerForbidFirefoxClosing";
        public static readonly string InstallerFirefoxIsOpen = "InstallerFirefoxIsOpen";

        public static readonly string InstallInProgressShown      = "InstallerInstallInProgressShown";
        public static readonly string InstallInProgressCloseClick = "InstallerInstallInProgressCloseClick";

        public static readonly string InstallFinishScreenShown        = "InstallerInstallFinishScreenShown";
        public static readonly string InstallerInstallFinishRestartClick = "InstallerInstallFinishRestartClick";
        public static readonly string InstallerInstallFinishRestartNotNow = "InstallerInstallFinishRestartNotNow";
        public static readonly string InstallFinishScreenClose        = "InstallerInstallFinishScreenClose";
        public static readonly string InstallFinishStartUsingClick    = "InstallerInstallFinishStartUsingClick";

        /// <summary>
        /// The uninstall and repair screen names carry no "Installer" prefix, unlike the install
        /// screens above.
        /// </summary>
        public static readonly string UninstallOrRepairScreenShown     = "UninstallOrRepairScreenShown";
        public static readonly string UninstallOrRepairRepairClick     = "UninstallOrRepairRepairClick";
        public static readonly string UninstallOrRepairUninstClick     = "UninstallOrRepairUninstClick";
        public static readonly string UninstallFirstScreenCancelClick = "UninstallFirstScreenCancelClick";
        public static readonly string UninstallOrRepairScreenClose    = "UninstallOrRepairScreenClose";

        public static readonly string RepairInProgressScreenShown      = "RepairInProgressScreenShown";
        public static readonly string RepairInProgressCloseClick       = "RepairInProgressCloseClick";

        public static readonly string RepairFinishScreenClose    = "RepairFinishScreenClose";
        public static readonly string RepairFinishScreenShown    = "RepairFinishScreenShown";

        public static readonly string UninstallInProgressScreenShown = "UninstallInProgressScreenShown";
        public static readonly string UninstallStartChatFailed       = "UninstallStartChatFailed";
        public static readonly string UninstallChatStarted          = "UninstallChatStarted";
        public static readonly string UninstallClientClosed          = "UninstallClientClosed";

        public static readonly string UninstalFinishedScreenShown = "UninstalFinishedScreenShown";

        public static readonly string InstallErorrPopupShown       = "InstallErorrPopupShown";
        public static readonly string InstallErorrPopupButtonClick = "InstallErorrPopupButtonClick";
    
        /// <summary>
        /// The value's casing differs from the field name: UpdateDriverUnsupportedOs sends
        /// "UpdateDriverUnsupportedOS".
        /// </summary>
        public static readonly string UpdateDriverUnsupportedOs    = "UpdateDriverUnsupportedOS";

        public static readonly string WindowsUpdateNeededPopupShown = "WindowsUpdateNeededPopupShown";
        public static readonly string WindowsUpdateNeededGetClick = "WindowsUpdateNeededGetClick";
    }
}
