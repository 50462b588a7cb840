/*
 * Install flow whose offer step accepts every bundle product, so all of them go on to the base
 * install steps.
 */
using Installer.Core.BundleProviders;
using Installer.Core.InstallerConfiguration;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts.Products;
using System.Threading;

namespace Installer.Core.InstallerFlow.Install
{
    public class NormalInstallFlow : InstallFlowBase
    {
        /// <summary>
        /// Returns the same array instance and never looks at the token.
        /// </summary>
        protected override Product[] OfferProductsToUser(Product[] bundleProducts, CancellationToken ct)
        {
            return bundleProducts;
        }

        public NormalInstallFlow(IBundleProvider bundleProvider, IStatReporter stat, IConfigurationManager configurationManager) : base(bundleProvider, stat, configurationManager)
        {
        }
    }
}
