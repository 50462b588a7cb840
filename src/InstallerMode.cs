/*
 * The job the installer was started for, chosen by the startup arguments.
 */
namespace Installer.Core
{
    public enum InstallerMode
    {
        Install,
        Uninstall,
        Update,
        HardRemove,
        Repair
    }
}
