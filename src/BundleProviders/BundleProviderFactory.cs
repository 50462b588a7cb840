/*
 * Chooses where the bundle comes from: an install reads bundle.xml beside the running installer,
 * every other mode the bundle that the install saved in the installer data folder.
 */
using System;
using System.IO;
using Installer.Core.Helpers;
using Installer.Core.InstallerConfiguration;

namespace Installer.Core.BundleProviders
{
    public class BundleProviderFactory
    {
        private readonly IInstallerStartupArgs _args;

        public BundleProviderFactory(IInstallerStartupArgs args)
        {
            _args = args;
        }

        public IBundleProvider GetBundleProvider()
        {
            var path = _args.InstallerMode == InstallerMode.Install
                ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bundle.xml")
                : ApplicationPathes.BundleExpectedPath;
            return new LocalXmlBundleProvider(path);
        }
    }
}
