/*
 * Picks the installer flow object for a mode from the startup arguments. Install and uninstall
 * choose a silent or normal flow by the IsSilent flag, and so does update, while hard remove and
 * repair each have a single flow. Every flow shares the bundle provider, stat
 * reporter and configuration manager passed in here, and any other combination ends in an
 * ArgumentException.
 */
using System;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers.SylaTixHelpers;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow.Install;
using Installer.Core.InstallerFlow.Repair;
using Installer.Core.InstallerFlow.Uninstall;
using Installer.Core.InstallerFlow.Update;
using Installer.Core.StatReporter;

namespace Installer.Core.InstallerFlow
{
    public class InstallerFlowResolver
    {
        private IInstallerStartupArgs _args;

        private readonly IBundleProvider _bundleProvider;
        private readonly IStatReporter _statReporter;
        private readonly IConfigurationManager _configurationManager;
        private readonly SylaTixChatLauncher _sylaTixChatLauncher;

        public InstallerFlowResolver(IInstallerStartupArgs args
                , IBundleProvider bundleProvider, IStatReporter statReporter, IConfigurationManager configurationManager, SylaTixChatLauncher sylaTixChatLauncher)
        {
            _args = args;

            _bundleProvider = bundleProvider;
            _statReporter = statReporter;
            _configurationManager = configurationManager;
            _sylaTixChatLauncher = sylaTixChatLauncher;
        }
        
        /// <summary>
        /// Uses the mode given on the command line; the overload lets a caller resolve a different
        /// mode with the same arguments.
        /// </summary>
        public IInstallerFlow ResolveFlow()
        {
            return ResolveFlow(_args.InstallerMode);
        }

        public IInstallerFlow ResolveFlow(InstallerMode installerMode)
        {

            if (installerMode == InstallerMode.Install)
            {
                if (_args.IsSilent)
                    return new SilentInstallFlow(_bundleProvider, _statReporter, _configurationManager);

                else
                    return new NormalInstallFlow(_bundleProvider, _statReporter, _configurationManager);
            }

            if (installerMode == InstallerMode.Uninstall)
            {
                // Uninstall flows get the product name from the arguments, while install flows
                // receive none.
                if (_args.IsSilent)
                    return new SilentUninstallFlow(_bundleProvider, _statReporter, _args.ProductName, _configurationManager);
                else
                    return new NormalUninstallFlow(_bundleProvider, _statReporter, _args.ProductName, _configurationManager);
            }

            if (installerMode == InstallerMode.Update)
            {
                // Version.Parse runs before the silent check, so a missing or malformed
                // VersionToUpdate throws here for either update flow.
                var updateVersion = Version.Parse(_args.VersionToUpdate);

                if (_args.IsSilent)
                    return new SilentProductUpdateFlow(_args.ProductName, updateVersion, _bundleProvider, _statReporter, _configurationManager);
                else
                    return new NormalProductUpdateFlow(_args.ProductName, updateVersion, _bundleProvider, _statReporter, _configurationManager);
            }
            // Hard remove targets the product named in the arguments; the repair flow below
            // receives no product name.
            if (installerMode == InstallerMode.HardRemove)
                
                return new HardRemoveFlow(_bundleProvider, _statReporter, _args.ProductName, _configurationManager);

            if(installerMode == InstallerMode.Repair)
                return new RepairFlow(_bundleProvider, _statReporter, _configurationManager);

            // The message embeds _args through its ToString.
            throw new ArgumentException(string.Format("Invalid command line arguments {0}. Could not resolve installer flow.", _args));
        }
    }
}
