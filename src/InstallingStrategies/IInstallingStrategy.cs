/*
 * Installs a package into a folder and removes it from there, reporting progress.
 */
using System.Threading;
using Installer.Core.Helpers.Progress;

namespace Installer.Core.InstallingStrategies
{
    public interface IInstallingStrategy
    {
        InstallErrorCode Install(string packagePath, string targetDirectory, IProgress<int> progress, CancellationToken ct);
        InstallErrorCode Remove(string packagePath, string targetDirectory, IProgress<int> progress, CancellationToken ct);
    }
}
