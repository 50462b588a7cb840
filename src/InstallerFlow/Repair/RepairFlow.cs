/*
 * Repairs one named product from the bundle. It picks the product, lets an update service override
 * its version, chooses the install folder, gets an installer package, wipes old data, reinstalls
 * and records where the product went. The package is obtained before any data is removed, so when
 * neither a download nor a cached copy is available the flow fails with the old installation
 * untouched. The configuration manager is shared state: GetVersionToRepair builds its cached
 * configuration, InitParameters reads the recorded folder from it, and the final step writes the
 * new folder back to disk.
 */
using Installer.Core.BundleProviders;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.HardRemove;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts;
using Installer.Core.XmlContracts.Products;
using Exceptionless.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Installer.Core.InstallerFlow.Repair
{
    internal class RepairFlow : IInstallerFlow
    {
        private readonly IBundleProvider _bundleProvider;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly IStatReporter _statReporter;
        private readonly IConfigurationManager _configurationManager;
        private readonly WebInstaller _webInstaller;
        private readonly CustomAcionExecutor _actionExecutor;

        public RepairFlow(IBundleProvider bundleProvider, IStatReporter statReporter, IConfigurationManager configurationManager)
        {
            _bundleProvider = bundleProvider;
            _statReporter = statReporter;
            _configurationManager = configurationManager;
            // This flow calls only ExecutePostActions on the executor below, so the pre-install
            // selector is not used here.
            _webInstaller = new WebInstaller(_logger, new InstallerDownloader(), new InstallingStrategyFactory(), statReporter);
            _actionExecutor = new CustomAcionExecutor("Install",
                x => x.PreInstallActions,
                x => x.PostInstallActions);
        }

        public InstallationParameters InstallationParameters { get; set; }

        public bool CanRunFlow()
        {
            return true;
        }

        public async Task<InstallerResult> RunFlowAsync(CancellationToken ct, ITotalProgressReporter<int> progress)
        {
            try
            {
                // The whole sequence runs on a thread-pool task so the caller's thread stays free,
                // and the token is passed both to TaskEx.Run and to each awaited step.
                return await TaskEx.Run(async () =>
                {
                    _statReporter.ReportStat(Stat.RepairStart);
                    var currentProgress = progress.CurrentOperationProgress;
                    var productToRepair = GetProductToRepair();
                    // InitParameters must follow GetProductToRepair because the folder lookup is
                    // keyed by the product name; a null product falls through to the default
                    // folder.
                    InitParameters(productToRepair);
                    currentProgress.Report(10);
                    // The package is found before RemoveData runs. If there is neither a download
                    // nor a cached copy, the exception propagates from here and the existing data
                    // stays in place.
                    var msiPath = await GetMsiPathToInstall(ct, productToRepair);
                    var hardRemover = new SylaTixHardRemover(currentProgress);
                    hardRemover.RemoveData(true);
                    var installErrorCode = await _webInstaller.InstallAsync(productToRepair, ct, currentProgress, msiPath,
                        InstallationParameters);
                    if (!WebInstaller.IsSucceeded(installErrorCode))
                        throw new InvalidOperationException($"Repairing {productToRepair?.Name} failed with code {installErrorCode}.");
                    // The wrapped result carries the product and target folder that the post
                    // actions and the path record below consume.
                    var installResult = WebInstallResult<Product>.Create(installErrorCode, msiPath,
                        InstallationParameters?.TargetDirectory,
                        productToRepair);
                    _actionExecutor.ExecutePostActions(installResult, ct);
                    _configurationManager.AddInstalledProductPath(installResult.Product?.Name,
                        installResult.InstallFolderPath);
                    _statReporter.ReportStat(Stat.RepairFinish);
                    return InstallerResult.RepairCompleted;
                }, ct).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                // Cancellation is logged and rethrown without reporting RepairFailed, so only
                // other exceptions are counted as failed repairs.
                _logger.Info("Repair flow was canceled.");
                throw;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Repair flow failed.");
                _statReporter.ReportStat(Stat.RepairFailed);
                throw;
            }
        }

        private void InitParameters(Product productToRepair)
        {
            var productInstallationFolder = _configurationManager.GetInstalledProductPath(productToRepair?.Name);
            // Example: with no folder recorded for the product the lookup returns an empty string,
            // so the default installation path is used.
            var installationPath = !string.IsNullOrWhiteSpace(productInstallationFolder)
                ? productInstallationFolder
                : ApplicationPathes.DefaultInstallationPath;
            InstallationParameters = new InstallationParameters(installationPath, true);
        }

        private async Task<string> GetMsiPathToInstall(CancellationToken ct, Product productToRepair)
        {
            string tempFolderMsi;
            try
            {
                // Download progress goes to a separate Progress instance rather than
                // currentProgress, so the overall operation stays at the 10 reported earlier while
                // downloading.
                tempFolderMsi = await _webInstaller.DownloadWithFileCheckAndRetryAsync(productToRepair, ct, new Progress(),
                    ApplicationPathes.TempFolder).ConfigureAwait(false);
                var msiToInstallPath = Path.Combine(ApplicationPathes.InstallerDataFolder, Path.GetFileName(tempFolderMsi));
                // The downloaded file is copied into the installer data folder, overwriting any
                // earlier copy. When its name matches one of the two fixed names below, it becomes
                // the cached copy that a later failed download falls back on.
                File.Copy(tempFolderMsi, msiToInstallPath, true);
                return msiToInstallPath;
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                _logger.Error(ex, "Failad download msi");
                var msiToInstall32 = Path.Combine(ApplicationPathes.InstallerDataFolder, "SylaTix32.msi");
                var msiToInstall64 = Path.Combine(ApplicationPathes.InstallerDataFolder, "SylaTix64.msi");
                // The first fixed name is preferred when both exist; with neither present the
                // original download exception is rethrown.
                if (File.Exists(msiToInstall32))
                {
                    return msiToInstall32;
                }
                else if (File.Exists(msiToInstall64))
                {
                    return msiToInstall64;
                }
                else
                {
                    throw;
                }
            }
        }

        private Product GetProductToRepair()
        {
            var allProducts = _bundleProvider.GetBundle().Products;
            // Lookup is by exact, case-sensitive name; when no product matches, null is returned
            // and the version query is skipped.
            var sylaTix = allProducts.FirstOrDefault(x => x.Name == "SylaTix");

            if (sylaTix != null)
            {
                var repairVersion = GetVersionToRepair();
                // A null or empty answer from the service keeps the version that came with the
                // bundle.
                if (!string.IsNullOrEmpty(repairVersion))
                {
                    sylaTix.Version = repairVersion;
                }
            }
            return sylaTix;
        }

        private string GetVersionToRepair()
        {
            try
            {
                var config = _configurationManager.GetConfigurationInfo();
                var bundle = _bundleProvider.GetBundle();
                var requestLink = new Uri(
                    $"https://api.updates.example/v1/abs/version/info?bid={bundle.Id}&affid={config.Affid}&compid={config.CompId}&prodID={config.MainProductId}");
                var json = JObject.Parse(new HttpWebHelper("Installer").GetData(requestLink.ToString()));
                // The version is read from the object under the same file name the cached-copy
                // fallback checks first; a missing key yields null through the null-conditional
                // chain.
                return json?.Value<JObject>("SylaTix32.msi")?.Value<string>("Version");
            }
            catch (Exception e)
            {
                // Any failure of the request or the parsing ends as null, so the repair continues
                // with the bundle's version.
                _logger.Error(e, "Failed parse apdate API response");
                return null;
            }
        }
    }
}
