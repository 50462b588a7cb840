/*
 * The affid written in the bundle.
 */
using Installer.Core.XmlContracts;

namespace Installer.Core.Affid
{
    /// <summary>
    /// AffidManager asks this source last, so the bundle's affid is used only when the command
    /// line, patch info and saved configuration give none.
    /// </summary>
    public class AffidFromBundleProvider : IAffidProvider
    {
        private readonly Bundle _bundle;

        public AffidFromBundleProvider(Bundle bundle)
        {
            _bundle = bundle;
        }

        public AffidInfo GetAffid()
        {
            // A null bundle Affid becomes an empty Value through AffidInfo, and the manager then
            // falls back to an empty AffidInfo.
            return new AffidInfo(_bundle.Affid);
        }
    }
}
