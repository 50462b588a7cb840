/*
 * Updates one installed product to a given version. RunFlowAsync checks that the update applies
 * and downloads the new setup into the temp folder with retries. It copies that setup into the
 * installer data folder and rewrites the recorded install path for the Zenvetia rename and for the
 * move to x86 Program Files. It then runs the pre-update actions, performs the update through the
 * web installer, saves the bundle and runs the post-update actions. The bundle is fetched from the
 * provider on each access, and InstallationParameters is only set partway through the run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers;
using Installer.Core.Helpers.FileSystem;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.InstallerFlow.Update
{
    public abstract class ProductUpdateFlowBase : IInstallerFlow
    {
        private readonly string _productName;
        private readonly Version _versionToUpdate;
        private readonly IBundleProvider _bundleProvider;
        private readonly IStatReporter _statReporter;
        private readonly IConfigurationManager _configurationManager;
        private readonly WebInstaller _webInstaller;
        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;

        private readonly CustomAcionExecutor _actionExecutor;

        /// <summary>
        /// Creates a default InstallingStrategyFactory, InstallerDownloader and RealFileSystem and
        /// forwards them to the internal constructor.
        /// </summary>
        protected ProductUpdateFlowBase(
            string productName,
            Version versionToUpdate,
            IBundleProvider bundleProvider,
            IStatReporter statReporter,
            IConfigurationManager configurationManager)
            : this(
                  productName,
                  versionToUpdate,
                  bundleProvider,
                  statReporter,
                  configurationManager,
                  new InstallingStrategyFactory(),
                  new InstallerDownloader(), new RealFileSystem())
        {
        }

        /// <summary>
        /// Only the collaborators are null-checked. productName, versionToUpdate and
        /// configurationManager are stored exactly as given.
        /// </summary>
        internal ProductUpdateFlowBase(
            string productName,
            Version versionToUpdate,
            IBundleProvider bundleProvider,
            IStatReporter statReporter,
            IConfigurationManager configurationManager,
            IInstallingStrategyFactory installingFactory,
            IInstallerDownloader downloader,
            IFileSystem fileSystem)
        {
            if (bundleProvider == null) throw new ArgumentNullException(nameof(bundleProvider));
            if (statReporter == null) throw new ArgumentNullException(nameof(statReporter));
            if (installingFactory == null) throw new ArgumentNullException(nameof(installingFactory));
            if (downloader == null) throw new ArgumentNullException(nameof(downloader));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));

            _productName = productName;
            _versionToUpdate = versionToUpdate;
            _bundleProvider = bundleProvider;
            _statReporter = statReporter;
            _configurationManager = configurationManager;
            _fileSystem = fileSystem;
            _logger = LogManager.GetCurrentClassLogger(GetType());
            _webInstaller = new WebInstaller(_logger, downloader, installingFactory, statReporter);

            // The executor is labelled Update. It reads PreUpdateActions for the step before the
            // update and PostUpdateActions for the step after it.
            _actionExecutor = new CustomAcionExecutor(
                "Update",
                x => x.PreUpdateActions,
                x => x.PostUpdateActions);
        }

        /// <summary>
        /// Each access calls the provider again. The version written onto the product in
        /// RunFlowAsync reaches the saved bundle only if the provider returns the same object every
        /// time.
        /// </summary>
        protected XmlContracts.Bundle Bundle => _bundleProvider.GetBundle();

        public string ProductName => _productName;

        public Version VersionToUpdate => _versionToUpdate;

        public IBundleProvider BundleProvider => _bundleProvider;

        public bool CanRunFlow()
        {
            try
            {
                var currentProcess = Process.GetCurrentProcess();
                var parentProcess = currentProcess?.GetParent();
                bool canRun = false;
                if (parentProcess?.ProcessName != null && parentProcess.ProcessName.Equals("SylaTixService"))
                {
                    var ver = parentProcess?.MainModule?.FileVersionInfo?.FileVersion;
                    // Version.Parse throws on a null or malformed FileVersion, which ends in the
                    // catch and returns true.
                    canRun = Version.Parse(ver) < _versionToUpdate;
                    _logger.Info($@"Use service version update condition - " +
                                 $"parent process name: {parentProcess.ProcessName} " +
                                 $"parent process version: {ver}" +
                                 $"version to update: {_versionToUpdate}");
                }
                else
                {
                    var bundle = new LocalXmlBundleProvider(ApplicationPathes.BundleExpectedPath).GetBundle();
                    // The version is parsed before the name is compared. A malformed version on
                    // any product reached before a match therefore throws and also ends in the
                    // catch.
                    canRun = bundle.Products.Any(x =>
                    {
                        var v = Version.Parse(x.Version);
                        return x.Name == _productName && v < _versionToUpdate;
                    });
                    _logger.Info($@"Use bundle update condition - " +
                                 $"parent process name: {parentProcess?.ProcessName} " +
                                 $"version to update: {_versionToUpdate}");
                }

                if (!canRun)
                {
                    _logger.Warn(
                        $@"Can't run UpdateFlow. There are no product with name {_productName} " +
                        $"or product with later version than {_versionToUpdate} alredy installed.");
                }

                return canRun;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed read local bundle.xml during update flow");
                return true;
            }
        }

        /// <summary>
        /// Runs the whole sequence on a task started with the token. CanRunFlow is checked again
        /// here and throws InvalidOperationException if the update does not apply.
        /// </summary>
        public Task<InstallerResult> RunFlowAsync(CancellationToken ct, ITotalProgressReporter<int> progress)
        {
            return TaskEx.Run(
                async () =>
                {
                    if (!CanRunFlow())
                    {
                        throw new InvalidOperationException(
                            $"Can't run flow. There are no product with name {_productName} or product with later version than {_versionToUpdate} alredy installed.");
                    }

                    // If CanSupportSha2 returns false, the flow only reports a stat and the update
                    // carries on.
                    if (!DriverChecker.CanSupportSha2())
                    {
                        _statReporter.ReportStat(Stat.UpdateDriverUnsupportedOs);
                    }

                    // Returns null when the provider's bundle lacks the product. Setting Version
                    // on the next line then throws.
                    var productToUpdate = Bundle.Products.FirstOrDefault(x => x.Name == _productName);
                    // ToString(4) writes all four parts, such as 2.1.0.0. It throws
                    // ArgumentException when the target version was built with fewer than four
                    // components, as Version.Parse("2.1") would give.
                    productToUpdate.Version = _versionToUpdate.ToString(4);
                    var tempDownloadedInstallerPath = await _webInstaller.DownloadWithFileCheckAndRetryAsync(
                        productToUpdate,
                        ct,
                        progress.CurrentOperationProgress,
                        ApplicationPathes.TempFolder);

                    // copy installer from user temp to own folder (for release temp files that can remove installer by someone)
                    _fileSystem.CopyFile(tempDownloadedInstallerPath, Path.Combine(ApplicationPathes.InstallerDataFolder, Path.GetFileName(tempDownloadedInstallerPath)), true);

                    // Each migration reads the stored path and writes back a rewritten one, so
                    // MigrateTo86 works on the result of MigrateToDorvato.
                    MigrateToDorvato(productToUpdate);
                    MigrateTo86(productToUpdate);
                    // Read after both migrations, so the update targets the rewritten path.
                    var installPath = _configurationManager.GetInstalledProductPath(productToUpdate?.Name);
                    _actionExecutor.ExecutePreActions(productToUpdate, ct);
                    InstallationParameters = new InstallationParameters(installPath, true);
                    // Gets the downloaded file in the temp folder, not the copy made in the
                    // installer data folder.
                    var updateResult = await _webInstaller.UpdateAsync(
                                           productToUpdate,
                                           ct,
                                           progress.CurrentOperationProgress,
                                           tempDownloadedInstallerPath,
                                           InstallationParameters);
                    // Reached only when UpdateAsync completes without throwing, so a failed update
                    // leaves the saved bundle unchanged. The post actions receive the update
                    // result.
                    UpdateBundle();
                    _actionExecutor.ExecutePostActions(updateResult, ct);
                    return InstallerResult.UpdateCompleted;
                },
                ct);
        }

        /// <summary>
        /// Replaces every case-sensitive occurrence of Zenvetia in the recorded path with the
        /// manufacturer folder name and stores the result. Only the stored path changes; no files
        /// are moved here.
        /// </summary>
        void MigrateToDorvato(Product productToUpdate)
        {
            var installPath = _configurationManager.GetInstalledProductPath(productToUpdate?.Name);
            if (installPath.Contains("Zenvetia"))
            {
                var newInstallerPath = installPath.Replace("Zenvetia", ApplicationPathes.Manufacture);
                _configurationManager.AddInstalledProductPath(productToUpdate?.Name, newInstallerPath);
            }
        }

        /// <summary>
        /// On a 64-bit OS, a path under ProgramFiles is rewritten to ProgramFilesX86; for example,
        /// C:\Program Files\X becomes C:\Program Files (x86)\X. The x86 test comes first because
        /// the 64-bit folder is a prefix of the x86 one and would match again. ProgramFiles
        /// resolves by process bitness, so in a 32-bit process both folders are the x86 one and
        /// nothing changes.
        /// </summary>
        void MigrateTo86(Product productToUpdate)
        {
            var installPath = _configurationManager.GetInstalledProductPath(productToUpdate?.Name);
            if (Environment.Is64BitOperatingSystem)
            {
                var path64 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                var path86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                if (!installPath.Contains(path86))
                {
                    if (installPath.Contains(path64))
                    {
                        var newInstallerPath = installPath.Replace(path64, path86);
                        _configurationManager.AddInstalledProductPath(productToUpdate?.Name, newInstallerPath);
                    }
                }
            }
        }

        /// <summary>
        /// Hands the bundle back to the provider and writes it to BundleExpectedPath, the file that
        /// CanRunFlow reads on the next run.
        /// </summary>
        private void UpdateBundle()
        {
            _bundleProvider.UpdateBundle(Bundle);
            _bundleProvider.SaveBundleTo(ApplicationPathes.BundleExpectedPath);
        }

        /// <summary>
        /// Stays null until RunFlowAsync assigns it after the pre-update actions.
        /// </summary>
        public InstallationParameters InstallationParameters { get; set; }
    }
}
