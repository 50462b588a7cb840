/*
 * installer.exe: runs the job named on the command line (install, update, repair, uninstall or
 * hard remove) through Installer.Core, printing the total progress and the result. A non-silent
 * uninstall first offers the product's chat, which can end the installer. Exits 0 on success and
 * 1 after logging a failure.
 */
using System;
using System.IO;
using System.Threading;
using Installer.Core;
using Installer.Core.Helpers;
using Installer.Core.Helpers.DI;
using Installer.Core.Helpers.Log;
using Installer.Core.Helpers.Progress;
using Installer.Core.Helpers.SylaTixHelpers;
using Installer.Core.InstallerFlow.Update;
using Installer.Core.StatReporter;
using Installer.Core.ViewModels;

namespace Installer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Directory.CreateDirectory(ApplicationPathes.InstallerDataFolder);
            LogManager.ConfigureLogViaCode();
            var logger = LogManager.GetCurrentClassLogger();
            DorvatoDataUpdater.MoveInstallerData();

            IStatReporter statReporter = null;
            try
            {
                var bootstrap = new InstallerBootstrapper().Bootstrap(string.Join(" ", args));
                statReporter = bootstrap.StatReporter;
                if (bootstrap.StartupArgs.InstallerMode == InstallerMode.Uninstall && !bootstrap.StartupArgs.IsSilent
                    && StartChat())
                {
                    logger.Info("The chat has started, the installer ends.");
                    return 0;
                }

                var flow = bootstrap.CurrentFlow;
                if (!flow.CanRunFlow())
                {
                    logger.Error($"The {bootstrap.StartupArgs.InstallerMode} flow cannot run.");
                    return 1;
                }

                using (var progress = new TotalProgressReporter(new Progress()))
                {
                    progress.TotalProgressChanged += total => Console.WriteLine($"Progress: {total}%");
                    var result = flow.RunFlowAsync(CancellationToken.None, progress).GetAwaiter().GetResult();
                    logger.Info($"{result.Mode} completed. Reboot required: {result.RebootRequired}");
                }
                return 0;
            }
            catch (Exception e)
            {
                logger.Error(e, "The installer failed.");
                return 1;
            }
            finally
            {
                statReporter?.Flush();
            }
        }

        /// <summary>
        /// Offers the chat; true when it asked the installer to shut down.
        /// </summary>
        private static bool StartChat()
        {
            var shutdownRequested = false;
            MainWindowViewModel.Instance.UIManager.AppShutdownRequested += () => shutdownRequested = true;
            var chatLauncher = TinyIoC.TinyIoCContainer.Current.Resolve<SylaTixChatLauncher>();
            chatLauncher.TryStartChat();
            if (!shutdownRequested)
                chatLauncher.SendStat();
            return shutdownRequested;
        }
    }
}
