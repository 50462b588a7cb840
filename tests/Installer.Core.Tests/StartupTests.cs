/*
 * The start of every job: argument parsing and flow resolution, the affid order, patch info and
 * the merged configuration with its saved folders, as InstallerBootstrapper joins them.
 */
using System;
using System.IO;
using Installer.Core.Affid;
using Installer.Core.Helpers;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow.Update;
using Installer.Core.InstallerPatching;
using Installer.Core.XmlContracts;
using Xunit;

namespace Installer.Core.Tests
{
    public class StartupTests : IDisposable
    {
        private readonly TestEnvironment _env = new TestEnvironment();

        public void Dispose() => _env.Dispose();

        [Fact]
        public void ArgumentsChooseTheFlow()
        {
            // Puts an install of the product in place before the flows that name it with /product
            // are resolved.
            _env.InstallFirstVersion();

            // Switches match regardless of case ("/UNINSTALL", "/Silent"), and "/name=value"
            // switches fill the matching fields.
            var args = new InstallerStartupArgsParser("/UNINSTALL /Silent /product=SylaTix /affid=77").ParseArgs();
            Assert.Equal(InstallerMode.Uninstall, args.InstallerMode);
            Assert.True(args.IsSilent);
            Assert.Equal("SylaTix", args.ProductName);
            Assert.Equal("77", args.Affid);

            // An empty command line resolves to the normal install flow. Each case below pairs a
            // switch set with the flow type it is expected to pick.
            Assert.Equal("NormalInstallFlow", TestEnvironment.Bootstrap("").CurrentFlow.GetType().Name);
            Assert.Equal("SilentUninstallFlow", TestEnvironment.Bootstrap("/uninstall /silent /product=SylaTix").CurrentFlow.GetType().Name);
            Assert.Equal("NormalUninstallFlow", TestEnvironment.Bootstrap("/uninstall /product=SylaTix").CurrentFlow.GetType().Name);
            Assert.Equal("NormalProductUpdateFlow", TestEnvironment.Bootstrap("/update /product=SylaTix /version=2.0.0.0").CurrentFlow.GetType().Name);
            Assert.Equal("SilentProductUpdateFlow", TestEnvironment.Bootstrap("/update /silent /product=SylaTix /version=2.0.0.0").CurrentFlow.GetType().Name);
            Assert.Equal("HardRemoveFlow", TestEnvironment.Bootstrap("/hardremove").CurrentFlow.GetType().Name);
            Assert.Equal("RepairFlow", TestEnvironment.Bootstrap("/repair").CurrentFlow.GetType().Name);
        }

        [Fact]
        public void BadArgumentsAreRejected()
        {
            _env.WriteBundle();
            // An unknown switch such as "/bogus" makes Bootstrap throw ArgumentException.
            Assert.Throws<ArgumentException>(() => TestEnvironment.Bootstrap("/install /bogus"));
            // With the bundle also at its expected path, a silent update that has no /version is
            // expected to throw ArgumentNullException.
            File.Copy(TestEnvironment.BundleBesideInstaller, ApplicationPathes.BundleExpectedPath);
            Assert.Throws<ArgumentNullException>(() => TestEnvironment.Bootstrap("/update /silent /product=SylaTix"));
        }

        [Fact]
        public void AffidComesFromTheFirstSourceThatHasOne()
        {
            File.WriteAllText(ApplicationPathes.InstallerCurrentConfigPath, "{\"Affid\":\"config\"}");
            // The providers are given in the order arguments, patch info, configuration file,
            // bundle. The checks below show that the first one holding an affid wins.
            AffidInfo Pick(string argument, string patched) => new AffidManager(
                new PPIAffidProvider(new InstallerStartupArgsParser(argument).ParseArgs()),
                new AffidFromPatchInfoProvider(new InstallerPatchInfo(patched, "")),
                new AffidFromConfigurationFileProvider(),
                new AffidFromBundleProvider(new Bundle { Affid = "bundle" })).GetAffid();

            Assert.Equal("cli", Pick("/affid=cli", "patch").Value);
            // Without /affid the patch value "patch" wins over both the configuration file and the
            // bundle.
            Assert.Equal("patch", Pick("", "patch").Value);
            Assert.Equal("config", Pick("", "").Value);
            // Once the configuration file is gone, only the bundle's "bundle" is left.
            File.Delete(ApplicationPathes.InstallerCurrentConfigPath);
            Assert.Equal("bundle", Pick("", "").Value);
        }

        [Fact]
        public void PatchInfoIsReadFromTheExecutableTail()
        {
            // A temporary file plays the executable, and finally deletes it even when an assertion
            // fails.
            var exe = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(exe, new byte[] { 0x4D, 0x5A, 0, 1, 2, 0xFF });
                // Bytes with no PatchInfo element at the end give null.
                Assert.Null(InstallerPatchInfoReader.ReadFromFile(exe));

                // The XML element appended after the binary bytes is what ReadFromFile reads back.
                File.AppendAllText(exe, "<PatchInfo Affid=\"aff1\" ReferalId=\"ref1\" />");
                var info = InstallerPatchInfoReader.ReadFromFile(exe).Value;
                Assert.Equal("aff1", info.Affid);
                Assert.Equal("ref1", info.ReferalId);
            }
            finally
            {
                File.Delete(exe);
            }
        }

        [Fact]
        public void ConfigurationIsMergedAndKeepsInstalledFolders()
        {
            _env.WriteBundle();
            // The merged configuration takes the affid from the arguments and the ids from the
            // bundle. ReferalId is empty when there is no patch info, and a non-empty CompId is
            // filled in.
            var config = TestEnvironment.Bootstrap("/affid=cli").CurrentConfig;
            Assert.Equal("cli", config.Affid);
            Assert.Equal("TestBundle", config.BundleId);
            Assert.Equal("SylaTixId", config.MainProductId);
            Assert.Equal("", config.ReferalId);
            Assert.False(string.IsNullOrEmpty(config.CompId));

            // Bootstrap registers the configuration manager in TinyIoCContainer.Current, which is
            // why these tests cannot run in parallel.
            var manager = TinyIoC.TinyIoCContainer.Current.Resolve<IConfigurationManager>();
            manager.AddInstalledProductPath("SylaTix", "/opt/first");
            manager.AddInstalledProductPath("SylaTix", "/opt/sylatix");
            manager.AddInstalledProductPath("Other", "/opt/other");
            manager.RemoveInstalledProductPath("Other");

            // Bootstrapping again with no arguments reloads the saved state. The paths and the
            // "cli" affid both persist.
            TestEnvironment.Bootstrap("");
            var reloaded = TinyIoC.TinyIoCContainer.Current.Resolve<IConfigurationManager>();
            Assert.Equal("/opt/sylatix", reloaded.GetInstalledProductPath("SylaTix"));
            // A product with no saved path gives "", not null.
            Assert.Equal("", reloaded.GetInstalledProductPath("Other"));
            Assert.Equal("cli", reloaded.GetConfigurationInfo().Affid);
        }

        [Fact]
        public void OldZenvetiaDataMovesToDorvato()
        {
            // The old data folder lives under CommonApplicationData, beside the current one.
            var oldFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zenvetia", "InstallerData");
            Directory.CreateDirectory(oldFolder);
            try
            {
                File.WriteAllText(Path.Combine(oldFolder, "config.json"), "{}");
                File.WriteAllText(Path.Combine(oldFolder, "installer.log"), "old log");
                File.WriteAllText(ApplicationPathes.InstallerExpectedPath, "an older installer");

                // MoveInstallerData moves config.json over and drops the old log. It keeps the
                // installer file already at the expected path and removes the old folder.
                DorvatoDataUpdater.MoveInstallerData();

                Assert.Equal("{}", File.ReadAllText(ApplicationPathes.InstallerCurrentConfigPath));
                Assert.False(File.Exists(Path.Combine(ApplicationPathes.InstallerDataFolder, "installer.log")));
                Assert.True(File.Exists(ApplicationPathes.InstallerExpectedPath));
                Assert.False(Directory.Exists(oldFolder));
            }
            finally
            {
                // Removes the old folder's parent too, so nothing from it is left for the next
                // test.
                Directory.Delete(Path.GetDirectoryName(oldFolder), true);
            }
        }
    }
}
