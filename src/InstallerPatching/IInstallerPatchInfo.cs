/*
 * The affid and referral id that the download server wrote into the installer executable.
 */
namespace Installer.Core.InstallerPatching
{
    public interface IInstallerPatchInfo
    {
        string Affid { get; }
        string ReferalId { get; }
    }
}
