/*
 * Removes the named product of the bundle when the subclass offers it: the package kept in the
 * installer data folder is removed from the product's recorded folder (the default folder when
 * none is recorded), and the record is dropped.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.InstallerFlow.Uninstall
{
    /// <summary>
    /// Subclasses decide only whether removal is offered. CanRunFlow is always true, so this flow
    /// never declines to run.
    /// </summary>
    public abstract class UninstallFlowBase : IInstallerFlow
    {
        private readonly ILogger _logger;
        private readonly IBundleProvider _bundleProvider;
        private readonly IStatReporter _stat;
        private readonly string _productName;
        private readonly IInstallingStrategyFactory _installingFactory;
        private readonly IConfigurationManager _configurationManager;

        protected UninstallFlowBase(IBundleProvider bundleProvider, IStatReporter stat, string productName,
            IInstallingStrategyFactory installingFactory, IConfigurationManager configurationManager)
        {
            // The logger is taken for GetType(), so log entries name the concrete subclass rather
            // than this base class.
            _logger = LogManager.GetCurrentClassLogger(GetType());
            _bundleProvider = bundleProvider;
            _stat = stat;
            _productName = productName;
            _installingFactory = installingFactory;
            _configurationManager = configurationManager;
        }

        public InstallationParameters InstallationParameters { get; set; }

        protected abstract bool ShowUninstallOffer(Product product);

        public bool CanRunFlow()
        {
            return true;
        }

        /// <summary>
        /// The work runs on a pool thread with ct handed to TaskEx.Run. Only the current-operation
        /// part of the total progress reaches the strategy. If the offer is declined,
        /// UninstallCompleted is returned with nothing removed and no stat sent.
        /// </summary>
        public virtual Task<InstallerResult> RunFlowAsync(CancellationToken ct, ITotalProgressReporter<int> progress)
        {
            return TaskEx.Run(() =>
            {
                var result = InstallerResult.UninstallCompleted;
                // The first product whose Name equals _productName with ordinal, case-sensitive ==
                // is used. A missing product throws before any offer is shown.
                var product = _bundleProvider.GetBundle().Products.FirstOrDefault(x => x.Name == _productName);
                if (product == null)
                    throw new ArgumentException($"There is no product {_productName} in the bundle.");

                if (ShowUninstallOffer(product))
                    result.RebootRequired = Remove(product, ct, progress.CurrentOperationProgress);
                return result;
            }, ct);
        }

        /// <summary>
        /// Returns true only when the removal code is RebootRequired. Any failure, a missing kept
        /// package included, is logged, reported as UninstallFailed and rethrown. The recorded
        /// folder survives a failure because it is dropped only after a successful removal.
        /// </summary>
        private bool Remove(Product product, CancellationToken ct, Helpers.Progress.IProgress<int> progress)
        {
            _stat.ReportStat(Stat.UninstallStart(product.Name));
            try
            {
                // Removal uses the package copy kept in the installer data folder, named by the
                // last segment of the product URL. Nothing is downloaded here.
                var packagePath = Path.Combine(ApplicationPathes.InstallerDataFolder, product.PackageFileName);
                if (!File.Exists(packagePath))
                    throw new FileNotFoundException("The kept package is missing.", packagePath);

                // A null or empty record falls back to DefaultInstallationPath, so the package is
                // removed from where an install without a chosen folder would have put it.
                var folder = _configurationManager.GetInstalledProductPath(product.Name);
                if (string.IsNullOrEmpty(folder))
                    folder = ApplicationPathes.DefaultInstallationPath;

                // The strategy runs synchronously on this worker thread. ct reaches it, so
                // cancelling can end the removal with a code that fails IsSucceeded.
                var code = _installingFactory.GetStrategy(packagePath).Remove(packagePath, folder, progress, ct);
                if (!WebInstaller.IsSucceeded(code))
                    throw new InvalidOperationException($"Removing {product.Name} failed with code {code}.");

                // The record is dropped only after the removal succeeded. Afterwards the
                // configuration gives an empty path, as the uninstall test checks.
                _configurationManager.RemoveInstalledProductPath(product.Name);
                _stat.ReportStat(Stat.UninstallFinished(product.Name));
                return code == InstallErrorCode.RebootRequired;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Uninstall of {product.Name} failed.");
                _stat.ReportStat(Stat.UninstallFailed(product.Name));
                throw;
            }
        }
    }
}
