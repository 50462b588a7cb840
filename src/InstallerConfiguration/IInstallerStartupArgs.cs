/*
 * The installer's command line: the mode, silence, the product and version it targets and the
 * affid given by the caller. ToString gives the argument text.
 */
namespace Installer.Core.InstallerConfiguration
{
    public interface IInstallerStartupArgs
    {
        InstallerMode InstallerMode { get; }
        bool IsSilent { get; }
        string ProductName { get; }
        string VersionToUpdate { get; }
        string Affid { get; }
    }
}
