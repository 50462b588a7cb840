/*
 * Each job run through the flow that InstallerFlowResolver picks, with packages served by the
 * local server and installed by the Windows Installer stand-in, then the failures they rest on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Installer.Core.Helpers;
using Installer.Core.Helpers.Progress;
using Installer.Core.Helpers.Registry.SharedLibrary;
using Installer.Core.Helpers.SylaTixHelpers;
using Installer.Core.InstallerConfiguration;
using Installer.Core.ViewModels;
using Xunit;

namespace Installer.Core.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and calls Dispose after it, so every test gets its
    /// own TestEnvironment and its own files, served packages and request log.
    /// </summary>
    public class FlowTests : IDisposable
    {
        private readonly TestEnvironment _env = new TestEnvironment();

        public void Dispose() => _env.Dispose();

        private string InstalledFile => Path.Combine(_env.InstallFolder, "bin", "SylaTix.dll");

        private string KeptPackage => Path.Combine(ApplicationPathes.InstallerDataFolder, "SylaTix32.msi");

        /// <summary>
        /// Resolved from TinyIoC's current container on every read. An empty string means no
        /// recorded folder, which the uninstall, failed-install and cancelled-install tests expect.
        /// </summary>
        private static string RecordedFolder => TinyIoC.TinyIoCContainer.Current.Resolve<IConfigurationManager>().GetInstalledProductPath("SylaTix");

        /// <summary>
        /// The match needs "&amp;" on both sides of the substep. So "InstallFinish" matches
        /// "&amp;substep=InstallFinish&amp;" but not "&amp;substep=InstallFinished&amp;", and a
        /// substep sent as the query's last parameter is not counted.
        /// </summary>
        private int Tracked(string substep) => _env.Requests.Count(x => x.Contains($"&substep={substep}&"));

        [Fact]
        public void InstallPutsFilesRecordsFolderAndRunsActions()
        {
            _env.ServePackage("1.0.0.0", "bin/SylaTix.dll", "one", "readme.txt", "hello");
            _env.WriteBundle();
            var boot = TestEnvironment.Bootstrap("/install");

            var result = TestEnvironment.Run(boot.CurrentFlow);
            // Flush is called before any Tracked count, as in every test that reads the tracker
            // requests.
            boot.StatReporter.Flush();

            Assert.Equal(InstallerMode.Install, result.Mode);
            Assert.False(result.RebootRequired);
            Assert.Equal("one", File.ReadAllText(InstalledFile));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(_env.InstallFolder, "readme.txt")));
            // No folder was chosen, so the install records the default installation path.
            Assert.Equal(ApplicationPathes.DefaultInstallationPath, RecordedFolder);
            Assert.True(File.Exists(KeptPackage));
            Assert.Contains("Url=\"http://127.0.0.1", File.ReadAllText(ApplicationPathes.BundleExpectedPath));
            Assert.Equal("ran", RegistryApi.GetValue(TestEnvironment.TestKey + @"\Tests", "PreAction"));
            Assert.Contains("OpenUrlAction Successfully finished.", _env.Log);
            // The component-level stat and the flow-level stat must each be tracked exactly once
            // for one successful install.
            Assert.Equal(1, Tracked("Install_Finished_SylaTix"));
            Assert.Equal(1, Tracked("InstallFinish"));
        }

        [Fact]
        public void UpdateInstallsANewerVersionOnly()
        {
            _env.InstallFirstVersion();
            _env.ServePackage("2.0.0.0", "bin/SylaTix.dll", "two");

            var flow = TestEnvironment.Bootstrap("/update /silent /product=SylaTix /version=2.0.0.0").CurrentFlow;
            Assert.True(flow.CanRunFlow());
            Assert.Equal(InstallerMode.Update, TestEnvironment.Run(flow).Mode);

            Assert.Equal("two", File.ReadAllText(InstalledFile));
            Assert.Contains("Version=\"2.0.0.0\"", File.ReadAllText(ApplicationPathes.BundleExpectedPath));
            var older = TestEnvironment.Bootstrap("/update /product=SylaTix /version=1.5.0.0").CurrentFlow;
            Assert.False(older.CanRunFlow());
            Assert.Throws<InvalidOperationException>(() => TestEnvironment.Run(older));
            Assert.Equal("two", File.ReadAllText(InstalledFile));
        }

        [Fact]
        public void RepairReinstallsAndFallsBackToTheKeptPackage()
        {
            _env.InstallFirstVersion();
            File.Delete(InstalledFile);

            Assert.Equal(InstallerMode.Repair, TestEnvironment.Run(TestEnvironment.Bootstrap("/repair").CurrentFlow).Mode);
            Assert.Equal("one", File.ReadAllText(InstalledFile));
            Assert.Equal(ApplicationPathes.DefaultInstallationPath, RecordedFolder);

            // With the served files cleared, the repair cannot download and must use the kept
            // package. The count traces as 1 request for the first install, 1 for the first repair
            // and 3 failed tries here, since WebInstaller tries three times, giving 5.
            _env.Files.Clear();
            File.Delete(InstalledFile);
            TestEnvironment.Run(TestEnvironment.Bootstrap("/repair").CurrentFlow);
            Assert.Equal("one", File.ReadAllText(InstalledFile));
            Assert.Equal(1 + 1 + 3, _env.Requests.Count(x => x == TestEnvironment.PackagePath("1.0.0.0")));

            var cancellation = new CancellationTokenSource();
            // The cancel fires when the package is requested. The download ends in
            // OperationCanceledException, which WebInstaller does not retry, and the installed
            // file keeps its content.
            _env.BeforeAnswer = path =>
            {
                if (path.EndsWith(".msi"))
                    cancellation.Cancel();
            };
            Assert.ThrowsAny<OperationCanceledException>(() =>
                TestEnvironment.Run(TestEnvironment.Bootstrap("/repair").CurrentFlow, cancellation.Token));
            Assert.Equal("one", File.ReadAllText(InstalledFile));

            _env.BeforeAnswer = null;
            // Three bytes pass the empty-file check but are no valid package, so installing fails
            // and the flow throws. RepairFinish was tracked twice, by the two earlier successful
            // repairs in this test; the cancelled one counts toward neither expected substep.
            _env.Files[TestEnvironment.PackagePath("1.0.0.0")] = new byte[] { 1, 2, 3 };
            var boot = TestEnvironment.Bootstrap("/repair");
            Assert.Throws<InvalidOperationException>(() => TestEnvironment.Run(boot.CurrentFlow));
            boot.StatReporter.Flush();
            Assert.Equal(1, Tracked("RepairFailed"));
            Assert.Equal(2, Tracked("RepairFinish"));
        }

        [Fact]
        public void UninstallRemovesFilesAndRecordButNeedsTheKeptPackage()
        {
            _env.InstallFirstVersion();

            var result = TestEnvironment.Run(TestEnvironment.Bootstrap("/uninstall /silent /product=SylaTix").CurrentFlow);

            Assert.Equal(InstallerMode.Uninstall, result.Mode);
            // The whole install folder is gone and the recorded folder reads empty.
            Assert.False(Directory.Exists(_env.InstallFolder));
            Assert.Equal("", RecordedFolder);

            _env.InstallFirstVersion();
            // Without the kept package, Remove throws FileNotFoundException before calling the
            // strategy, so the installed file is left in place.
            File.Delete(KeptPackage);
            Assert.Throws<FileNotFoundException>(() =>
                TestEnvironment.Run(TestEnvironment.Bootstrap("/uninstall /silent /product=SylaTix").CurrentFlow));
            Assert.True(File.Exists(InstalledFile));
        }

        [Fact]
        public void ChatOfferedBeforeUninstallEndsTheInstallerWhenItSignals()
        {
            _env.InstallFirstVersion();
            var chat = Path.Combine(_env.InstallFolder, "SylaTix.exe");
            // The executable is replaced by a shell script that writes its arguments next to
            // itself. chmod then makes it runnable, so this test needs a Unix shell.
            File.WriteAllText(chat, "#!/bin/sh\necho \"$*\" > \"$0.args\"\n");
            Process.Start("chmod", $"+x \"{chat}\"").WaitForExit();
            var boot = TestEnvironment.Bootstrap("/uninstall /product=SylaTix");
            var shutdownRequested = false;
            Action onShutdown = () => shutdownRequested = true;
            MainWindowViewModel.Instance.UIManager.AppShutdownRequested += onShutdown;
            // This thread plays the chat's side. It waits up to 10 seconds for the arguments file
            // and for the named event to exist, then sets that event to signal the chat has
            // started.
            var chatSide = new Thread(() =>
            {
                EventWaitHandle started = null;
                SpinWait.SpinUntil(() => File.Exists(chat + ".args")
                    && EventWaitHandle.TryOpenExisting(@"Global\SylaTixUninstallChatStarted", out started), 10000);
                started?.Set();
            });
            chatSide.Start();

            // The handler is removed right after, because MainWindowViewModel.Instance is shared
            // across tests and would otherwise keep this test's lambda subscribed.
            TinyIoC.TinyIoCContainer.Current.Resolve<SylaTixChatLauncher>().TryStartChat();
            MainWindowViewModel.Instance.UIManager.AppShutdownRequested -= onShutdown;
            chatSide.Join();
            boot.StatReporter.Flush();

            Assert.Equal("/chat /uninstall /autorun", File.ReadAllText(chat + ".args").Trim());
            Assert.True(shutdownRequested);
            Assert.Equal(1, Tracked("UninstallChatStarted"));
        }

        [Fact]
        public void HardRemoveDeletesProductAndInstallerData()
        {
            _env.InstallFirstVersion();
            // A log written into the installer data folder must survive the hard remove, while the
            // config, bundle file and kept package are deleted.
            File.WriteAllText(Path.Combine(ApplicationPathes.InstallerDataFolder, "installer.log"), "kept");

            Assert.Equal(InstallerMode.HardRemove, TestEnvironment.Run(TestEnvironment.Bootstrap("/hardremove").CurrentFlow).Mode);

            Assert.False(Directory.Exists(_env.InstallFolder));
            Assert.False(File.Exists(ApplicationPathes.InstallerCurrentConfigPath));
            Assert.False(File.Exists(ApplicationPathes.BundleExpectedPath));
            Assert.False(File.Exists(KeptPackage));
            Assert.True(File.Exists(Path.Combine(ApplicationPathes.InstallerDataFolder, "installer.log")));
        }

        [Fact]
        public void FailedDownloadsAreRetried()
        {
            _env.ServePackage("1.0.0.0", "bin/SylaTix.dll", "one");
            // Two failing answers followed by a good one give three requests, the full
            // DownloadAttempts. A third failure would have failed the install.
            _env.FailuresLeft[TestEnvironment.PackagePath("1.0.0.0")] = 2;
            _env.WriteBundle();

            TestEnvironment.Run(TestEnvironment.Bootstrap("/install /silent").CurrentFlow);

            Assert.Equal(3, _env.Requests.Count(x => x == TestEnvironment.PackagePath("1.0.0.0")));
            Assert.Equal("one", File.ReadAllText(InstalledFile));
        }

        [Fact]
        public void BrokenPackageFailsTheInstall()
        {
            // The three-byte package is not empty, so the download passes and the install step
            // itself fails. That failure is reported at component and flow level, and no folder is
            // recorded.
            _env.Files[TestEnvironment.PackagePath("1.0.0.0")] = new byte[] { 1, 2, 3 };
            _env.WriteBundle();
            var boot = TestEnvironment.Bootstrap("/install /silent");

            Assert.Throws<InvalidOperationException>(() => TestEnvironment.Run(boot.CurrentFlow));
            boot.StatReporter.Flush();

            Assert.Equal(1, Tracked("Install_Failed_SylaTix"));
            Assert.Equal(1, Tracked("InstallFailed"));
            Assert.Equal("", RecordedFolder);
        }

        [Fact]
        public void CancelledInstallStopsAndIsReported()
        {
            _env.ServePackage("1.0.0.0", "bin/SylaTix.dll", "one", "readme.txt", "hello");
            _env.WriteBundle();
            var boot = TestEnvironment.Bootstrap("/install /silent");
            var cancellation = new CancellationTokenSource();
            var progress = new Progress();
            // The cancel is requested from the progress's Completed event, so cancellation happens
            // while the flow is running. The test then expects InstallCancel once, no recorded
            // folder and no bundle file.
            progress.Completed += cancellation.Cancel;

            using (var reporter = new TotalProgressReporter(progress))
                Assert.ThrowsAny<OperationCanceledException>(() => boot.CurrentFlow.RunFlowAsync(cancellation.Token, reporter).GetAwaiter().GetResult());
            boot.StatReporter.Flush();

            Assert.Equal(1, Tracked("InstallCancel"));
            Assert.Equal("", RecordedFolder);
            Assert.False(File.Exists(ApplicationPathes.BundleExpectedPath));
        }
    }
}
