/*
 * installer.exe's Main runs an install from the bundle beside it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Installer.Core.Helpers;
using Xunit;

namespace Installer.Core.Tests
{
    public class ProgramTests : IDisposable
    {
        private readonly TestEnvironment _env = new TestEnvironment();

        public void Dispose()
        {
            // Clears every trace listener, including any that Main left behind, so later tests do
            // not keep writing into this test's log file. _env.Dispose then removes its own
            // listener from the already emptied list.
            Trace.Listeners.Clear();
            _env.Dispose();
        }

        [Fact]
        public void MainInstallsSilently()
        {
            _env.ServePackage("1.0.0.0", "SylaTix.exe", "app");
            _env.WriteBundle();

            // The "/silent" run reads the bundle that WriteBundle placed beside the executable,
            // and it is expected to return exit code 0.
            Assert.Equal(0, Installer.Program.Main(new[] { "/silent" }));

            Assert.Equal("app", File.ReadAllText(Path.Combine(_env.InstallFolder, "SylaTix.exe")));
            // Success is checked in two places: the served file content in the install folder, and
            // the completion line in the installer.log file of the data folder.
            Assert.Contains("Install completed.", File.ReadAllText(Path.Combine(ApplicationPathes.InstallerDataFolder, "installer.log")));
        }
    }
}
