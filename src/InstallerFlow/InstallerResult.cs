/*
 * Describes how an installer run ended: which mode completed and whether Windows must restart.
 * Each static property builds a new instance on every read, with RebootRequired false. A caller
 * can therefore set RebootRequired on the object it received without affecting later reads.
 */
namespace Installer.Core.InstallerFlow
{
    public class InstallerResult
    {
        /// <summary>
        /// Each static property sets this to the flow that completed, for example RepairCompleted
        /// gives InstallerMode.Repair.
        /// </summary>
        public InstallerMode Mode { get; set; }

        /// <summary>
        /// Gets or sets true if Windows restarting is required
        /// </summary>
        public bool RebootRequired { get; set; }

        public static InstallerResult UninstallCompleted
        {
            get
            {
                return new InstallerResult {Mode = InstallerMode.Uninstall, RebootRequired = false};
            }
        }

        public static InstallerResult InstallCompleted
        {
            get
            {
                return new InstallerResult { Mode = InstallerMode.Install, RebootRequired = false };
            }
        }

        public static InstallerResult UpdateCompleted
        {
            get
            {
                return new InstallerResult { Mode = InstallerMode.Update, RebootRequired = false };
            }
        }

        public static InstallerResult HardRemoveCompleted
        {
            get
            {
                return new InstallerResult { Mode = InstallerMode.HardRemove, RebootRequired = false };
            }
        }

        public static InstallerResult RepairCompleted
        {
            get
            {
                return new InstallerResult { Mode = InstallerMode.Repair, RebootRequired = false };
            }
        }
    }
}
