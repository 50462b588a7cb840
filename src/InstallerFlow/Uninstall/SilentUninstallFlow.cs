/*
 * Uninstall flow for silent runs that still returns true from ShowUninstallOffer for every product
 * and delegates all other behaviour to UninstallFlowBase.
 */
using Installer.Core.BundleProviders;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts.Products;
using System.Security.Principal;
using Installer.Core.Helpers;

namespace Installer.Core.InstallerFlow.Uninstall
{
    public class SilentUninstallFlow : UninstallFlowBase
    {
        /// <summary>
        /// Takes the strategy factory explicitly. The shorter constructor below supplies a new
        /// InstallingStrategyFactory and chains here, so both paths reach the same base
        /// constructor.
        /// </summary>
        public SilentUninstallFlow(IBundleProvider bundleProvider, IStatReporter stat, string productName, IInstallingStrategyFactory installingFactory, IConfigurationManager configurationManager)
            : base(bundleProvider, stat, productName, installingFactory, configurationManager)
        {
        }

        public SilentUninstallFlow(IBundleProvider bundleProvider, IStatReporter stat, string productName, IConfigurationManager configurationManager)
            : this(bundleProvider, stat, productName, new InstallingStrategyFactory(), configurationManager)
        {
        }

        protected override bool ShowUninstallOffer(Product product)
        {
            return true;
        }
    }
}
