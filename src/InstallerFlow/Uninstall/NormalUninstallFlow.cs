/*
 * Uninstall flow that returns true from ShowUninstallOffer for every product and otherwise relies
 * on UninstallFlowBase. Its code is the same as ForceUninstallFlow's.
 */
using Installer.Core.BundleProviders;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts.Products;
using Installer.Core.Helpers.Progress;

namespace Installer.Core.InstallerFlow.Uninstall
{
    public class NormalUninstallFlow : UninstallFlowBase
    {
        public NormalUninstallFlow(IBundleProvider bundleProvider, IStatReporter stat, string productName, IInstallingStrategyFactory installingFactory, IConfigurationManager configurationManager)
            : base(bundleProvider, stat, productName, installingFactory, configurationManager)
        {
        }

        /// <summary>
        /// Creates a default InstallingStrategyFactory and chains to the constructor that takes
        /// one, so the caller needs to supply only the bundle, stats, product name and
        /// configuration.
        /// </summary>
        public NormalUninstallFlow(IBundleProvider bundleProvider, IStatReporter stat, string productName, IConfigurationManager configurationManager)
            : this(bundleProvider, stat, productName, new InstallingStrategyFactory(), configurationManager)
        {
        }

        protected override bool ShowUninstallOffer(Product product)
        {
            return true;
        }
    }
}
