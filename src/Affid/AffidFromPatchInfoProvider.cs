/*
 * The affid the download server wrote into the installer executable.
 */
using Installer.Core.InstallerPatching;

namespace Installer.Core.Affid
{
    public class AffidFromPatchInfoProvider : IAffidProvider
    {
        private readonly IInstallerPatchInfo _patchInfo;

        public AffidFromPatchInfoProvider(IInstallerPatchInfo patchInfo)
        {
            _patchInfo = patchInfo;
        }

        public AffidInfo GetAffid()
        {
            return new AffidInfo(_patchInfo.Affid);
        }
    }
}
