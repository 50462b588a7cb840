/*
 * One job of the installer (install, update, repair, uninstall or hard remove), run with progress.
 */
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Helpers.Progress;

namespace Installer.Core.InstallerFlow
{
    public interface IInstallerFlow
    {
        InstallationParameters InstallationParameters { get; set; }

        bool CanRunFlow();

        Task<InstallerResult> RunFlowAsync(CancellationToken ct, ITotalProgressReporter<int> progress);
    }
}
