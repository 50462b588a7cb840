/*
 * Installs a Windows Installer package into TARGETDIR and removes it with REMOVE=ALL. Progress
 * records go through MsiProgressHelper, cancellation answers the next record with cancel, and
 * codes that are not an InstallErrorCode count as Failed.
 */
using System;
using System.Threading;
using InstallManager.Msi;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;

namespace Installer.Core.InstallingStrategies
{
    /// <summary>
    /// Keeps no state but the logger. Each Install or Remove call builds its own MsiProgressHelper,
    /// so calls on one instance do not share progress.
    /// </summary>
    public class MsiInstallingStrategy : IInstallingStrategy
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public InstallErrorCode Install(string packagePath, string targetDirectory, Helpers.Progress.IProgress<int> progress, CancellationToken ct)
        {
            // The folder is wrapped in quotes so that a path with spaces stays a single property
            // value.
            return Run(packagePath, $"TARGETDIR=\"{targetDirectory}\"", progress, ct);
        }

        public InstallErrorCode Remove(string packagePath, string targetDirectory, Helpers.Progress.IProgress<int> progress, CancellationToken ct)
        {
            // Removal passes the same TARGETDIR alongside REMOVE=ALL, so the folder the caller
            // gives is named in both directions.
            return Run(packagePath, $"REMOVE=ALL TARGETDIR=\"{targetDirectory}\"", progress, ct);
        }

        private static InstallErrorCode Run(string packagePath, string commandLine, Helpers.Progress.IProgress<int> progress, CancellationToken ct)
        {
            var progressHelper = new MsiProgressHelper(progress);
            // The callback returns true to keep going. A cancel therefore takes effect only when
            // the next message arrives, and then MsiInterop's result code is mapped like any
            // other.
            var code = (int)MsiInterop.InstallProduct(packagePath, commandLine, message =>
            {
                if (message.Value.HasValue && message.ProgressMessageType.HasValue)
                    progressHelper.HandleMsiProgress(message);
                return !ct.IsCancellationRequested;
            });
            Logger.Info($"{packagePath} {commandLine} finished with code {code}");

            // For example, 1602 maps to Cancelled and 3010 to RebootRequired, while any value the
            // enum lacks, such as 5, becomes Failed.
            var result = Enum.IsDefined(typeof(InstallErrorCode), code) ? (InstallErrorCode)code : InstallErrorCode.Failed;
            // Completion is reported only for success codes. After a failure or a cancel the
            // progress stays where the last record left it.
            if (result == InstallErrorCode.Success || result == InstallErrorCode.RebootRequired)
                progressHelper.ReportComplete();
            return result;
        }
    }
}
