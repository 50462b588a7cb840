/*
 * Uninstall flow that returns true from ShowUninstallOffer for every product and leaves the rest
 * of the work to UninstallFlowBase. One constructor accepts an installing strategy factory, and
 * the other creates a default InstallingStrategyFactory and chains to the first.
 */
using Installer.Core.BundleProviders;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts.Products;
using Installer.Core.Helpers.Progress;

namespace Installer.Core.InstallerFlow.Uninstall
{
    public class ForceUninstallFlow : UninstallFlowBase
    {
        public ForceUninstallFlow(IBundleProvider bundleProvider, IStatReporter stat, string productName, IInstallingStrategyFactory installingFactory, IConfigurationManager configurationManager)
            : base(bundleProvider, stat, productName, installingFactory, configurationManager)
        {
        }

        public ForceUninstallFlow(IBundleProvider bundleProvider, IStatReporter stat, string productName, IConfigurationManager configurationManager)
            : this(bundleProvider, stat, productName, new InstallingStrategyFactory(), configurationManager)
        {
        }

        /// <summary>
        /// Returns true without looking at the product.
        /// </summary>
        protected override bool ShowUninstallOffer(Product product)
        {
            return true;
        }
    }
}
