/*
 * Gives the bundle the installer works on, takes a changed one and saves it to a file.
 */
using Installer.Core.XmlContracts;

namespace Installer.Core.BundleProviders
{
    public interface IBundleProvider
    {
        Bundle GetBundle();
        void UpdateBundle(Bundle bundle);
        void SaveBundleTo(string path);
    }
}
