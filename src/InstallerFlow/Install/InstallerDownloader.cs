/*
 * Downloads through WebClient, one wrapper per download; the task gives the file's path.
 */
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Progress;

namespace Installer.Core.InstallerFlow.Install
{
    public class InstallerDownloader : IInstallerDownloader
    {
        public Task<string> DownloadAsync(string url, string filePath, CancellationToken ct, IProgress<int> progress)
        {
            return new WebClientAsyncWrapper().DownloadFileAsync(url, filePath, ct, progress);
        }
    }
}
