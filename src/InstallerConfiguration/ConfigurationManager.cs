/*
 * Builds and persists the installer's configuration. GetConfigurationInfo lazily merges values
 * from the affid provider, patch info, bundle, computer id provider, startup arguments and default
 * browser with the installed-folder map read back from a JSON file, then caches the result. The
 * per-product folder methods read and change that cached map, and the add and remove methods write
 * the whole configuration back to the same file. Because those methods dereference the cached
 * configuration directly, GetConfigurationInfo has to have been called once before any of them.
 */
using Installer.Core.Affid;
using Installer.Core.Helpers;
using Installer.Core.Helpers.ComputerId;
using Installer.Core.Helpers.Log;
using Installer.Core.InstallerPatching;
using Installer.Core.XmlContracts;
using Installer.Core.XmlContracts.Products;
using Exceptionless.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Installer.Core.InstallerConfiguration
{
    public class ConfigurationManager : IConfigurationManager
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly IAffidProvider _affidProvider;
        private readonly IInstallerPatchInfo _patchInfo;
        private readonly Bundle _bundle;
        private readonly IComputerIdProvider _compIdProvider;
        private readonly IInstallerStartupArgs _installerArguments;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private IInstallerConfiguration _installerConfiguration;

        public ConfigurationManager(IAffidProvider affidProvider, IInstallerPatchInfo patchInfo, Bundle bundle,
            IComputerIdProvider compIdProvider, IInstallerStartupArgs installerArguments)
        {
            // Every dependency is checked here, so a missing one fails at construction rather than
            // later when the configuration is first merged.
            if (affidProvider == null)
            {
                throw new ArgumentNullException(nameof(affidProvider));
            }
            if (patchInfo == null)
            {
                throw new ArgumentNullException(nameof(patchInfo));
            }
            if (bundle == null)
            {
                throw new ArgumentNullException(nameof(bundle));
            }
            if (compIdProvider == null)
            {
                throw new ArgumentNullException(nameof(compIdProvider));
            }
            if (installerArguments == null)
            {
                throw new ArgumentNullException(nameof(installerArguments));
            }

            _affidProvider = affidProvider;
            _patchInfo = patchInfo;
            _bundle = bundle;
            _compIdProvider = compIdProvider;
            _installerArguments = installerArguments;
        }

        public void AddInstalledProductPath(string productName, string installResultInstallFolderPath)
        {
            var existingPathes = _installerConfiguration.InstalledProductPathes;
            // Adding for a product that already has a folder replaces it, so each product keeps
            // one folder; the file is rewritten on every call.
            if (existingPathes.ContainsKey(productName))
            {
                existingPathes[productName] = installResultInstallFolderPath;
            }
            else
            {
                existingPathes.Add(productName, installResultInstallFolderPath);
            }
            SaveToFile();
        }

        public string GetInstalledProductPath(string productName)
        {
            // The result is an empty string rather than null when the name is null or empty or has
            // no entry, so callers can test it with IsNullOrWhiteSpace.
            var installPath = string.Empty;
            if (!string.IsNullOrEmpty(productName) && _installerConfiguration.InstalledProductPathes.ContainsKey(productName))
            {
                installPath = _installerConfiguration.InstalledProductPathes[productName];
            }

            return installPath;
        }

        public void RemoveInstalledProductPath(string productName)
        {
            // The file is written only when an entry was actually removed.
            if (_installerConfiguration.InstalledProductPathes.ContainsKey(productName))
            {
                _installerConfiguration.InstalledProductPathes.Remove(productName);
                SaveToFile();
            }
        }

        public IInstallerConfiguration GetConfigurationInfo()
        {
            // The first call builds and caches the configuration; later calls return the same
            // instance, so changes made by the path methods are visible through it.
            return _installerConfiguration ?? (_installerConfiguration = MergeInstallerConfiguration());
        }

        private IInstallerConfiguration MergeInstallerConfiguration()
        {
            // If the bundle has no critical product, mainProductId comes back empty and the
            // InstallerConfiguration constructor throws ArgumentException, so the whole merge
            // fails.
            var affid = _affidProvider.GetAffid().Value;
            var bundleId = _bundle.Id;
            var mainProductId = GetMainProductIdFromBundle(_bundle);
            var refId = _patchInfo.ReferalId;
            var compId = _compIdProvider.GetComputerId();
            // Only the folder map survives from the saved file; every other value is rebuilt from
            // the current sources on each run.
            var installedPathes = ReadPathesFromFile();
            var trialPolicy = GetTrialPolicyFromBundle(_bundle);
            var defaultBrowser = DefaultBrowserHelper.GetDefaultBrowser();
            // IsUpdate is true only when the installer was started in Update mode.
            var isUpdate = _installerArguments.InstallerMode == InstallerMode.Update;

            Logger.Info($"Merged start info: BundleId:{bundleId} " +
                        $"Affid:{affid} ReferalId:{refId} MainProductId:{mainProductId}");

            return new InstallerConfiguration(affid, bundleId, refId, mainProductId, compId, installedPathes,
                trialPolicy, defaultBrowser, isUpdate);
        }

        private string GetTrialPolicyFromBundle(Bundle bundle)
        {
            return MainProductFromBundle(bundle)?.TrialPolicy ?? string.Empty;
        }

        private string GetMainProductIdFromBundle(Bundle bundle)
        {
            return MainProductFromBundle(bundle)?.Id ?? string.Empty;
        }

        private Product MainProductFromBundle(Bundle bundle)
        {
            Product product = null;
            try
            {
                // First returns the first critical product. When none is critical, First throws
                // InvalidOperationException, which is caught so the method returns null; a null
                // Products list also yields null.
                product = bundle.Products?.First(p => p.IsCritical);
            }
            catch (InvalidOperationException)
            {
                Logger.Warn("Bundle contains more than one critical product. Cannot specify main product.");
            }
            return product;
        }

        private void SaveToFile()
        {
            var pathToInstallerInfoFileInDataFolder = ApplicationPathes.InstallerCurrentConfigPath;
            var jsonConfig = Json.Serialize<IInstallerConfiguration>(_installerConfiguration);
            try
            {
                // The path is expanded for environment variables before writing. Only a missing
                // directory is caught and logged, so other I/O errors reach the caller.
                File.WriteAllText(Environment.ExpandEnvironmentVariables(pathToInstallerInfoFileInDataFolder), jsonConfig);
            }
            catch (DirectoryNotFoundException e)
            {
                _logger.Error(e, "Cannot save installer information into file. Directory doesn't exist.");
            }
        }

        private Dictionary<string, string> ReadPathesFromFile()
        {
            var pathToInstallerInfoFileInDataFolder = Environment.ExpandEnvironmentVariables(ApplicationPathes.InstallerCurrentConfigPath);

            var installedProducts = new Dictionary<string, string>();
            // A missing file, empty content, or a file without a folder map all give an empty
            // dictionary.
            if (File.Exists(pathToInstallerInfoFileInDataFolder))
            {
                try
                {
                    var installerInfoJson = File.ReadAllText(pathToInstallerInfoFileInDataFolder);
                    if (!string.IsNullOrWhiteSpace(installerInfoJson))
                    {
                        var configuration =
                            JsonConvert.DeserializeObject<InstallerConfiguration>(installerInfoJson);
                        if (configuration?.InstalledProductPathes != null)
                        {
                            installedProducts = configuration.InstalledProductPathes;
                        }
                    }
                }
                catch (DirectoryNotFoundException e)
                {
                    // Only DirectoryNotFoundException is handled here; malformed JSON or other
                    // read errors propagate out of GetConfigurationInfo.
                    _logger.Error(e, "Cannot read installer information from file. Directory doesn't exist.");
                    return installedProducts;
                }
            }
            return installedProducts;
        }
    }
}
