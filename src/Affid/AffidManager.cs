/*
 * Picks the affid from the first source that has one: the command line, the executable's patch
 * info, the saved configuration, then the bundle.
 */
using System.Linq;

namespace Installer.Core.Affid
{
    public class AffidManager : IAffidProvider
    {
        private readonly IAffidProvider[] _providers;

        public AffidManager(PPIAffidProvider ppiProvider, AffidFromPatchInfoProvider patchInfoProvider,
            AffidFromConfigurationFileProvider configurationFileProvider, AffidFromBundleProvider bundleProvider)
        {
            _providers = new IAffidProvider[] { ppiProvider, patchInfoProvider, configurationFileProvider, bundleProvider };
        }

        public AffidInfo GetAffid()
        {
            return _providers.Select(x => x.GetAffid()).FirstOrDefault(x => !string.IsNullOrEmpty(x.Value))
                   ?? new AffidInfo(string.Empty);
        }
    }
}
