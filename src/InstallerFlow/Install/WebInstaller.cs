/*
 * Downloads, installs and updates one product package, reporting each step's statistics.
 * Downloads are tried three times and an empty file counts as a failed try; an update whose code
 * is neither Success nor RebootRequired throws.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.InstallerFlow.Install
{
    /// <summary>
    /// Wraps each step with stat reports: a started stat before the work, then a finished or failed
    /// stat after it. IsSucceeded is internal static, so UninstallFlowBase judges its removal codes
    /// by the same rule.
    /// </summary>
    public class WebInstaller
    {
        /// <summary>
        /// Counts every try, the first one included. With 3, two failed tries are retried at once,
        /// with no delay, and a third failure rethrows.
        /// </summary>
        private const int DownloadAttempts = 3;
        private readonly ILogger _logger;
        private readonly IInstallerDownloader _downloader;
        private readonly IInstallingStrategyFactory _installingFactory;
        private readonly IStatReporter _statReporter;

        public WebInstaller(ILogger logger, IInstallerDownloader downloader, IInstallingStrategyFactory installingFactory, IStatReporter statReporter)
        {
            _logger = logger;
            _downloader = downloader;
            _installingFactory = installingFactory;
            _statReporter = statReporter;
        }

        /// <summary>
        /// The result is folder combined with the package file name, so a URL ending in
        /// /SylaTix32.msi gives folder\SylaTix32.msi. Every try writes to that same path. The
        /// started stat is reported once for the whole call, not once per try.
        /// </summary>
        public async Task<string> DownloadWithFileCheckAndRetryAsync(ProductBase product, CancellationToken ct, Helpers.Progress.IProgress<int> progress, string folder)
        {
            var filePath = Path.Combine(folder, product.PackageFileName);
            _statReporter.ReportStat(Stat.DownloadComponentStarted(product.Name));
            // The loop has no bound of its own. It ends only by the return after a good download
            // or by the rethrow in the catch.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    await _downloader.DownloadAsync(product.DownloadUrl, filePath, ct, progress);
                    // A download that completes but leaves no file, or a file of zero bytes,
                    // becomes an exception. It then takes the same retry path as a network error.
                    if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
                        throw new InvalidDataException($"Downloaded file {filePath} is empty.");

                    _statReporter.ReportStat(Stat.DownloadComponentFinished(product.Name));
                    return filePath;
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    // The catch filter lets OperationCanceledException pass straight out: a
                    // cancelled download is not logged here, not retried and not reported as
                    // failed.
                    _logger.Error(e, $"Download of {product.DownloadUrl}, attempt {attempt}, failed.");
                    // For example, attempt 1 or 2 falls through and loops again, while attempt 3
                    // reports DownloadComponentFailed once and rethrows the last error with its
                    // stack.
                    if (attempt >= DownloadAttempts)
                    {
                        _statReporter.ReportStat(Stat.DownloadComponentFailed(product.Name));
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// A failing code does not throw here, unlike UpdateAsync. The caller gets the code and
        /// decides. The finished stat is sent for Success and for RebootRequired.
        /// </summary>
        public async Task<InstallErrorCode> InstallAsync(Product product, CancellationToken ct, Helpers.Progress.IProgress<int> progress, string packagePath, InstallationParameters parameters)
        {
            _statReporter.ReportStat(Stat.InstallComponentStarted(product.Name));
            var code = await RunStrategyAsync(ct, progress, packagePath, parameters);
            _statReporter.ReportStat(IsSucceeded(code)
                ? Stat.InstallComponentFinished(product.Name)
                : Stat.InstallComponentFailed(product.Name));
            return code;
        }

        /// <summary>
        /// Any code other than Success or RebootRequired reports UpdateFailed and then throws. On
        /// success the code, package path, target folder and product are wrapped into the
        /// WebInstallResult that post-install actions receive.
        /// </summary>
        public async Task<WebInstallResult<Product>> UpdateAsync(Product product, CancellationToken ct, Helpers.Progress.IProgress<int> progress, string packagePath, InstallationParameters parameters)
        {
            _statReporter.ReportStat(Stat.UpdateStart(product.Name));
            var code = await RunStrategyAsync(ct, progress, packagePath, parameters);
            if (!IsSucceeded(code))
            {
                _statReporter.ReportStat(Stat.UpdateFailed(product.Name));
                throw new InvalidOperationException($"Update of {product.Name} failed with code {code}.");
            }
            _statReporter.ReportStat(Stat.UpdateFinish(product.Name));
            return WebInstallResult<Product>.Create(code, packagePath, parameters.TargetDirectory, product);
        }

        /// <summary>
        /// The factory picks the strategy from the package path. The synchronous Install then runs
        /// through TaskEx.Run so callers can await it. The token goes only to the strategy, not to
        /// TaskEx.Run.
        /// </summary>
        private Task<InstallErrorCode> RunStrategyAsync(CancellationToken ct, Helpers.Progress.IProgress<int> progress, string packagePath, InstallationParameters parameters)
        {
            var strategy = _installingFactory.GetStrategy(packagePath);
            return TaskEx.Run(() => strategy.Install(packagePath, parameters.TargetDirectory, progress, ct));
        }

        /// <summary>
        /// RebootRequired (3010) counts as success as well as Success (0). Cancelled and Failed,
        /// and anything else, do not.
        /// </summary>
        internal static bool IsSucceeded(InstallErrorCode code)
        {
            return code == InstallErrorCode.Success || code == InstallErrorCode.RebootRequired;
        }
    }
}
