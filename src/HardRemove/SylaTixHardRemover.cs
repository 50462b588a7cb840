/*
 * Removes SylaTix without its package: ends its running processes, deletes the default
 * installation folder and, unless asked to keep it, the installer's saved configuration, bundle
 * and kept packages (the log stays). Progress is reported after each step.
 */
using System.Diagnostics;
using System.IO;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;

namespace Installer.Core.HardRemove
{
    public class SylaTixHardRemover
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly IProgress<int> _progress;

        public SylaTixHardRemover(IProgress<int> progress)
        {
            _progress = progress;
        }

        public void RemoveData(bool keepInstallerData)
        {
            foreach (var process in Process.GetProcessesByName("SylaTix"))
            {
                Logger.Info($"Ending SylaTix process {process.Id}");
                process.Kill();
                process.WaitForExit();
            }
            _progress.Report(33);

            if (Directory.Exists(ApplicationPathes.DefaultInstallationPath))
                Directory.Delete(ApplicationPathes.DefaultInstallationPath, true);
            _progress.Report(66);

            if (!keepInstallerData && Directory.Exists(ApplicationPathes.InstallerDataFolder))
            {
                File.Delete(ApplicationPathes.InstallerCurrentConfigPath);
                File.Delete(ApplicationPathes.BundleExpectedPath);
                foreach (var package in Directory.GetFiles(ApplicationPathes.InstallerDataFolder, "*.msi"))
                    File.Delete(package);
            }
            _progress.SetCompleted();
        }
    }
}
