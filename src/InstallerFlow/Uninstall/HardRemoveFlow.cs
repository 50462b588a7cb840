/*
 * Replaces the base uninstall run with a full data removal. RunFlowAsync ignores the bundle,
 * product name and strategies and hands the work to SylaTixHardRemover, which reports through the
 * current operation progress. ShowUninstallOffer returns false for any product.
 */
using Installer.Core.BundleProviders;
using Installer.Core.HardRemove;
using Installer.Core.Helpers.Log;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallingStrategies;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts.Products;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Helpers.Progress;

namespace Installer.Core.InstallerFlow.Uninstall
{
    internal class HardRemoveFlow : UninstallFlowBase
    {
        public HardRemoveFlow(IBundleProvider bundleProvider, IStatReporter stat, string productName, IConfigurationManager configurationManager) :
            base(bundleProvider, stat, productName, new InstallingStrategyFactory(), configurationManager)
        { }

        /// <summary>
        /// The token only governs starting the task; once RemoveData runs, it cannot be cancelled.
        /// Its exceptions propagate out of the await, and ConfigureAwait(false) keeps the
        /// continuation off the caller's context.
        /// </summary>
        public override async Task<InstallerResult> RunFlowAsync(CancellationToken ct, ITotalProgressReporter<int> progress)
        {
            return await TaskEx.Run(
                    () =>
                    {
                        var hardRemover = new SylaTixHardRemover(progress.CurrentOperationProgress);
                        hardRemover.RemoveData(false);
                        return InstallerResult.HardRemoveCompleted;
                    },
                    ct).ConfigureAwait(false);
        }

        protected override bool ShowUninstallOffer(Product product)
        {
            return false;
        }
    }
}
