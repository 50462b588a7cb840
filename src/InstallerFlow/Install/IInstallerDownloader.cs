/*
 * Downloads a URL into a file, reporting progress.
 */
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Helpers.Progress;

namespace Installer.Core.InstallerFlow.Install
{
    public interface IInstallerDownloader
    {
        Task<string> DownloadAsync(string url, string filePath, CancellationToken ct, IProgress<int> progress);
    }
}
