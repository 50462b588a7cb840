/*
 * Patch info read from the installer executable; the empty info has empty strings, never nulls.
 */
namespace Installer.Core.InstallerPatching
{
    public struct InstallerPatchInfo : IInstallerPatchInfo
    {
        public InstallerPatchInfo(string affid, string referalId)
        {
            Affid = affid ?? string.Empty;
            ReferalId = referalId ?? string.Empty;
        }

        public string Affid { get; }
        public string ReferalId { get; }

        public static InstallerPatchInfo GetEmptyInfo()
        {
            return new InstallerPatchInfo(string.Empty, string.Empty);
        }
    }
}
