/*
 * Defines a silent install flow and a small holder that pairs a product with its required
 * prerequisites. The silent flow passes every bundle product through the offer step. Both
 * constructors fix the installation parameters to the default installation path with the flag set
 * to true, so the user never chooses a folder. The second constructor lets the caller supply the
 * installing strategy factory, downloader and file system instead of the defaults the base would
 * use.
 */
using Installer.Core.BundleProviders;
using Installer.Core.Helpers;
using Installer.Core.Helpers.FileSystem;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts.Products;
using System;
using System.Threading;
using Installer.Core.Helpers.Progress;

namespace Installer.Core.InstallerFlow.Install
{
    /// <summary>
    /// Both values are required at construction, which throws ArgumentNullException for either
    /// null; the public setters can still assign null later.
    /// </summary>
    internal class ProductToInstall
    {
        public Product Product { get; set; }

        public Prerequisite[] RequiredPrerequisites { get; set; }

        public ProductToInstall(Product product, Prerequisite[] requiredPrerequisites)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            if (requiredPrerequisites == null)
            {
                throw new ArgumentNullException(nameof(requiredPrerequisites));
            }

            Product = product;
            RequiredPrerequisites = requiredPrerequisites;
        }
    }

    public class SilentInstallFlow : InstallFlowBase
    {
        public SilentInstallFlow(IBundleProvider bundleProvider, IStatReporter stat, IConfigurationManager configurationManager)
            : base(bundleProvider, stat, configurationManager)
        {
            // Assigned after the base constructor has run. Each constructor repeats the assignment
            // because neither chains to the other.
            InstallationParameters = new InstallationParameters(ApplicationPathes.DefaultInstallationPath, true);
        }

        public SilentInstallFlow(
            IBundleProvider bundleProvider, IStatReporter stat, IInstallingStrategyFactory installingFactory, IInstallerDownloader downloader, IFileSystem fileSystem, IConfigurationManager configurationManager)
            : base(bundleProvider, stat, installingFactory, downloader, fileSystem, configurationManager)
        {
            InstallationParameters = new InstallationParameters(ApplicationPathes.DefaultInstallationPath, true);
        }

        protected override Product[] OfferProductsToUser(Product[] bundleProducts, CancellationToken ct)
        {
            return bundleProducts;
        }
    }
}
