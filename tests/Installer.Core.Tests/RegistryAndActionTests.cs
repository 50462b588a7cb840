/*
 * Registry access on Mono's registry, and the custom actions of a bundle run through
 * CustomAcionExecutor.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Installer.Core.Helpers.Registry;
using Installer.Core.Helpers.Registry.SharedLibrary;
using Installer.Core.InstallerFlow;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.InstallingStrategies;
using Installer.Core.XmlContracts.CustomActions;
using Installer.Core.XmlContracts.Products;
using Microsoft.Win32;
using Xunit;

namespace Installer.Core.Tests
{
    public class RegistryAndActionTests : IDisposable
    {
        /// <summary>
        /// Sits under TestKey, the subtree that TestEnvironment's Cleanup deletes, so nothing
        /// written here outlives the test.
        /// </summary>
        private const string Key = TestEnvironment.TestKey + @"\Registry";
        private readonly TestEnvironment _env = new TestEnvironment();

        public void Dispose() => _env.Dispose();

        [Fact]
        public void RegistryApiWritesReadsAndDeletes()
        {
            // "Sub" does not exist yet, so SetValue has to create the missing keys along the path.
            RegistryApi.SetValue(Key + @"\Sub", "Name", "value");
            Assert.Equal("value", RegistryApi.GetValue(Key + @"\Sub", "Name"));
            RegistryApi.DeleteValue(Key + @"\Sub", "Name");
            Assert.Null(RegistryApi.GetValue(Key + @"\Sub", "Name"));
            // DeleteKey refuses a key that still has the subkey "Sub" and throws
            // InvalidOperationException, while DeleteTree removes the key together with its
            // subkeys.
            Assert.Throws<InvalidOperationException>(() => RegistryApi.DeleteKey(Key));
            RegistryApi.DeleteTree(Key);
            Assert.Null(RegistryApi.GetValue(Key + @"\Sub", "Name"));
            // Checks through Microsoft.Win32 directly that the HKEY_CURRENT_USER path form maps
            // onto Registry.CurrentUser.
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Dorvato\Registry"));
            // A hive root that RegistryApi does not know throws NotImplementedException. The
            // bundle test relies on this to make one action fail.
            Assert.Throws<NotImplementedException>(() => RegistryApi.SetValue(@"HKEY_NOWHERE\Key", "Name", "value"));
        }

        [Fact]
        public void ValueAccessorOpensItsKeyAndConverts()
        {
            using (var accessor = new RegistryValueAccessor(Registry.CurrentUser, @"Software\Dorvato\Registry", "Count"))
            {
                // The value is stored as the string "5", and Get<int> converts it to 5. "abc"
                // cannot be converted, so Get(7) returns its default of 7, and so does a deleted
                // value with "none".
                accessor.Set("5");
                Assert.Equal(5, accessor.Get<int>());
                accessor.Set("abc");
                Assert.Equal(7, accessor.Get(7));
                accessor.DeleteValue();
                Assert.Equal("none", accessor.Get("none"));
            }
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Dorvato\Registry", true))
            {
                // Wraps a key that is already open for writing. Set(9) stores an int, so the raw
                // GetValue call compares equal to 9.
                new RegistryKeyAccessor(key).GetValueAccessor("Count").Set(9);
                Assert.Equal(9, key.GetValue("Count"));
            }
        }

        [Fact]
        public void KeyCopyTakesValuesAndSubkeys()
        {
            RegistryApi.SetValue(Key + @"\Source\Child", "Leaf", "green");
            using (var source = Registry.CurrentUser.OpenSubKey(@"Software\Dorvato\Registry\Source", true))
            {
                // A DWord value plus the "Child" subkey with a string, to show that CopyTo takes
                // both value kinds and walks down into subkeys.
                source.SetValue("Number", 3, RegistryValueKind.DWord);
                using (var target = Registry.CurrentUser.CreateSubKey(@"Software\Dorvato\Registry\Target"))
                    source.CopyTo(target);
            }
            Assert.Equal(3, RegistryApi.GetValue(Key + @"\Target", "Number"));
            Assert.Equal("green", RegistryApi.GetValue(Key + @"\Target\Child", "Leaf"));
        }

        [Fact]
        public void BundleActionsRunAndFailuresDoNotStopTheRest()
        {
            var product = (Product)new XmlSerializer(typeof(Product)).Deserialize(new StringReader($@"
<Product Name=""SylaTix"">
  <PreInstallActions>
    <RegistryValueAction Key=""HKEY_NOWHERE\Key"" Name=""Broken"" Value=""x"" />
    <RegistryValueAction Key=""{Key}"" Name=""Done"" Value=""yes"" />
  </PreInstallActions>
  <PostInstallActions>
    <OpenUrlAction Url=""http://127.0.0.1:{_env.Port}/welcome"" />
  </PostInstallActions>
</Product>"));
            // The list selectors tell the executor which action lists of a Product to run before
            // and after the install.
            var executor = new CustomAcionExecutor("install", x => x.PreInstallActions, x => x.PostInstallActions);

            executor.ExecutePreActions(product, CancellationToken.None);
            // Post-actions get a successful install result. The OpenUrlAction points at the test
            // server, not an outside site.
            executor.ExecutePostActions(WebInstallResult<Product>.Create(InstallErrorCode.Success, "p.msi", "/opt", product), CancellationToken.None);
            // Done is written even though the action before it threw.
            Assert.Equal("yes", RegistryApi.GetValue(Key, "Done"));

            RegistryApi.DeleteValue(Key, "Done");
            executor.ExecutePreActions(product, new CancellationToken(true));
            Assert.Null(RegistryApi.GetValue(Key, "Done"));
        }
    }
}
