/*
 * Installs the products of the bundle that the subclass offers. For each one it downloads the
 * package, keeps a copy in the installer data folder, runs the pre-install actions, installs into
 * InstallationParameters (the default folder when none was set), runs the post-install actions and
 * records the folder; then it saves the bundle for the later modes. Two operations count per
 * product: the download and the install.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers;
using Installer.Core.Helpers.FileSystem;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.InstallerFlow.Install
{
    /// <summary>
    /// Subclasses choose only which bundle products to install; the download, copy, action, install
    /// and bookkeeping steps are shared.
    /// </summary>
    public abstract class InstallFlowBase : IInstallerFlow
    {
        /// <summary>
        /// Total progress expects products times two operations, so three offered products make
        /// six: one download and one install each.
        /// </summary>
        private const int OperationsPerProduct = 2;
        private readonly ILogger _logger;
        private readonly IBundleProvider _bundleProvider;
        private readonly IStatReporter _stat;
        private readonly IFileSystem _fileSystem;
        private readonly IConfigurationManager _configurationManager;
        private readonly WebInstaller _webInstaller;
        /// <summary>
        /// Built with the Install stage name and selectors for each product's PreInstallActions and
        /// PostInstallActions.
        /// </summary>
        private readonly CustomAcionExecutor _actionExecutor;

        /// <summary>
        /// Uses the default strategy factory, downloader and real file system; the other
        /// constructor lets these be replaced.
        /// </summary>
        protected InstallFlowBase(IBundleProvider bundleProvider, IStatReporter stat, IConfigurationManager configurationManager)
            : this(bundleProvider, stat, new InstallingStrategyFactory(), new InstallerDownloader(), new RealFileSystem(), configurationManager)
        {
        }

        protected InstallFlowBase(IBundleProvider bundleProvider, IStatReporter stat, IInstallingStrategyFactory installingFactory,
            IInstallerDownloader downloader, IFileSystem fileSystem, IConfigurationManager configurationManager)
        {
            _logger = LogManager.GetCurrentClassLogger(GetType());
            _bundleProvider = bundleProvider;
            _stat = stat;
            _fileSystem = fileSystem;
            _configurationManager = configurationManager;
            _webInstaller = new WebInstaller(_logger, downloader, installingFactory, stat);
            _actionExecutor = new CustomAcionExecutor("Install", x => x.PreInstallActions, x => x.PostInstallActions);
        }

        public InstallationParameters InstallationParameters { get; set; }

        protected abstract Product[] OfferProductsToUser(Product[] bundleProducts, CancellationToken ct);

        /// <summary>
        /// The install flow has no precondition, so Program always goes on to run it.
        /// </summary>
        public bool CanRunFlow()
        {
            return true;
        }

        public async Task<InstallerResult> RunFlowAsync(CancellationToken ct, ITotalProgressReporter<int> progress)
        {
            // InstallStart comes before any work, then InstallFinish on success, InstallCancel on
            // cancellation or InstallFailed on any other exception; the last two rethrow, so the
            // caller still sees the failure.
            _stat.ReportStat(Stat.InstallStart);
            try
            {
                // The work runs on a pool thread, and ConfigureAwait(false) lets the continuation
                // run without the caller's context; a token that is already cancelled makes the
                // task cancelled before it starts.
                var result = await TaskEx.Run(() => InstallProductsAsync(ct, progress), ct).ConfigureAwait(false);
                _stat.ReportStat(Stat.InstallFinish);
                return result;
            }
            catch (OperationCanceledException)
            {
                // Reached from the token or from a Cancelled install code, and also by
                // TaskCanceledException, which derives from OperationCanceledException.
                _logger.Info("Install flow was canceled.");
                _stat.ReportStat(Stat.InstallCancel);
                throw;
            }
            catch (Exception e)
            {
                // Any other exception, such as a download error or a non-success install code, is
                // logged and reported before it is rethrown.
                _logger.Error(e, "Install flow failed.");
                _stat.ReportStat(Stat.InstallFailed);
                throw;
            }
        }

        private async Task<InstallerResult> InstallProductsAsync(CancellationToken ct, ITotalProgressReporter<int> progress)
        {
            // The result starts as InstallCompleted and only its RebootRequired flag is set below.
            var result = InstallerResult.InstallCompleted;
            // The subclass may offer fewer products than the bundle holds; with none the loop is
            // skipped, but the bundle is still saved.
            var products = OfferProductsToUser(_bundleProvider.GetBundle().Products, ct);
            progress.InitInstallFlow(products.Length * OperationsPerProduct);
            // When no parameters were set, products install into
            // ApplicationPathes.DefaultInstallationPath.
            var parameters = InstallationParameters ?? new InstallationParameters(ApplicationPathes.DefaultInstallationPath, true);

            foreach (var product in products)
            {
                // Checked once per product, so cancellation stops before the next download;
                // products installed earlier in the loop are not removed here.
                ct.ThrowIfCancellationRequested();
                // The package goes to the temp folder, and the returned path is used both for the
                // kept copy and for the install.
                var packagePath = await _webInstaller.DownloadWithFileCheckAndRetryAsync(product, ct,
                    progress.CurrentOperationProgress, ApplicationPathes.TempFolder);
                // The copy in the installer data folder overwrites any older one and stays for
                // later modes; hard remove deletes the *.msi files there.
                _fileSystem.CopyFile(packagePath, Path.Combine(ApplicationPathes.InstallerDataFolder, product.PackageFileName), true);
                // Pre-install actions run once the package is on disk and before its install
                // starts.
                _actionExecutor.ExecutePreActions(product, ct);

                var code = await _webInstaller.InstallAsync(product, ct, progress.CurrentOperationProgress, packagePath, parameters);
                // A Cancelled code becomes OperationCanceledException, so RunFlowAsync reports
                // InstallCancel rather than InstallFailed.
                if (code == InstallErrorCode.Cancelled)
                    throw new OperationCanceledException($"Installing {product.Name} was canceled.");
                // Any other code that IsSucceeded rejects aborts the remaining products.
                if (!WebInstaller.IsSucceeded(code))
                    throw new InvalidOperationException($"Installing {product.Name} failed with code {code}.");

                // Once any product needs a reboot the flag stays true: codes success,
                // RebootRequired, success leave it true.
                result.RebootRequired |= code == InstallErrorCode.RebootRequired;
                _actionExecutor.ExecutePostActions(
                    WebInstallResult<Product>.Create(code, packagePath, parameters.TargetDirectory, product), ct);
                // The folder is recorded only after the post-install actions finish, so a failure
                // leaves no path for that product.
                _configurationManager.AddInstalledProductPath(product.Name, parameters.TargetDirectory);
            }

            // Saved only when every offered product installed; the later modes read this file
            // through BundleProviderFactory.
            _bundleProvider.SaveBundleTo(ApplicationPathes.BundleExpectedPath);
            return result;
        }
    }
}
