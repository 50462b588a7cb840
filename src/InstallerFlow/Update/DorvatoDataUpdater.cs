/*
 * Moves installer data from the old Zenvetia folder under common application data into the current
 * installer data folder. It then places a copy of the running installer at its expected path and
 * deletes the old folder. Failures are logged, not thrown. A single file that fails to copy is
 * skipped, while any other failure ends the migration and leaves the old folder in place.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;

namespace Installer.Core.InstallerFlow.Update
{
    public static class DorvatoDataUpdater
    {
        static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public static void MoveInstallerData()
        {
            try
            {
                string oldInstallerDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zenvetia",
                    "InstallerData");
                if (Directory.Exists(oldInstallerDataFolder))
                {
                    // The test runs on the full path, so names such as setup.log.bak are left
                    // behind as well.
                    var oldInstallerDataFiles = Directory.EnumerateFiles(oldInstallerDataFolder)
                        .Where(x => !x.Contains("installer.exe") && !x.Contains(".log"));
                    Logger.Info("Start copy installer data");
                    foreach (var file in oldInstallerDataFiles)
                    {
                        try
                        {
                            string fileName = Path.GetFileName(file);
                            if (!string.IsNullOrWhiteSpace(fileName) && File.Exists(file))
                            {
                                string newFile = Path.Combine(ApplicationPathes.InstallerDataFolder, fileName);
                                // Overwrites any file of the same name already in the new folder.
                                File.Copy(file, newFile, true);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e, "Error copy file");
                        }
                    }

                    TryCopyInstaller();

                    Directory.Delete(oldInstallerDataFolder, true);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to copy when update to Dorvato");
            }
        }

        /// <summary>
        /// Returns true only when a copy was made, and the caller ignores the result. A file already
        /// at the expected path is overwritten.
        /// </summary>
        private static bool TryCopyInstaller()
        {
            bool updated = false;
            var executingAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            if (executingAssembly == null || executingAssembly.Location == null)
            {
                Logger.Error("DorvatoDataUpdater.TryCopyInstaller(). Failed to copy when update to Dorvato");
            }
            else
            {
                var expectedInstallerPath = ApplicationPathes.InstallerExpectedPath;
                // string.Equals is ordinal and case-sensitive, so the same path in different
                // letter case counts as different and triggers a copy.
                if (!executingAssembly.Location.Equals(expectedInstallerPath))
                {
                    File.Copy(executingAssembly.Location, expectedInstallerPath, true);
                    updated = true;
                }
            }

            return updated;
        }
    }
}
