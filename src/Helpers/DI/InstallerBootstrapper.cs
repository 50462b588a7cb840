/*
 * Registers the installer's services in the TinyIoC container at startup, then resolves the
 * statistics reporter, configuration, install flow and startup arguments for the caller. Order
 * matters: startup arguments, patch info, bundle and affid providers are registered before the
 * configuration manager is resolved, and the configuration is registered before the flow resolver
 * runs. BootstrapResult only carries the four resolved services.
 */
using Installer.Core.Affid;
using Installer.Core.BundleProviders;
using Installer.Core.Helpers.ComputerId;
using Installer.Core.Helpers.FileSystem;
using Installer.Core.Helpers.SylaTixHelpers;
using Installer.Core.InstallerConfiguration;
using Installer.Core.InstallerFlow;
using Installer.Core.InstallerPatching;
using Installer.Core.StatReporter;
using Installer.Core.XmlContracts;
using TinyIoC;

namespace Installer.Core.Helpers.DI
{
	public class InstallerBootstrapper
	{
		public BootstrapResult Bootstrap(string startupArgs)
		{
			TinyIoCContainer container = TinyIoCContainer.Current;
			container.Register<IComputerIdProvider, ComputerIdProvider>();
			container.Register<IHttpWebHelper>(new HttpWebHelper("Installer"));
			container.Register<IFileSystem, RealFileSystem>();
			container.Register<IConfigurationManager, ConfigurationManager>();
			container.Register<FireFoxProcessHelper>();
			// A single chat launcher is shared by every resolve; its bundle and statistics
			// dependencies are needed only when it is first resolved, after they are registered
			// below.
			container.Register<SylaTixChatLauncher>().AsSingleton();

			var argsParser = new InstallerStartupArgsParser(startupArgs);
			var installerStartupArgs = argsParser.ParseArgs();
			container.Register(installerStartupArgs);

			BootstrapPatchInfo(container);
			BootstrapBundleProvider(container);
			BootstrapAffid(container);

			var configurationManager = container.Resolve<IConfigurationManager>();
			// GetConfigurationInfo is called once here, and its result is registered as the
			// instance every later resolve receives.
			container.Register<IInstallerConfiguration>(configurationManager.GetConfigurationInfo());
			container.Register<IStatReporter, StatReporter.StatReporter>();

			var currentFlow = container.Resolve<InstallerFlowResolver>().ResolveFlow();

			container.Register(currentFlow);

			return new BootstrapResult(container.Resolve<IStatReporter>(), 
										container.Resolve<IInstallerConfiguration>(),
										container.Resolve<IInstallerFlow>(),
										container.Resolve<IInstallerStartupArgs>());
		}

		private void BootstrapBundleProvider(TinyIoCContainer container)
		{
			container.Register<BundleProviderFactory>();
			var bundleProvider = container.Resolve<BundleProviderFactory>().GetBundleProvider();
			container.Register(bundleProvider);
			// The bundle is fetched once at startup and registered as an instance, so every
			// consumer gets the same Bundle.
			var bundle = bundleProvider.GetBundle();
			container.Register(bundle);
		}

		private void BootstrapAffid(TinyIoCContainer container)
		{
			container.Register<PPIAffidProvider>();
			container.Register<AffidFromPatchInfoProvider>();
			container.Register<AffidFromBundleProvider>();
			container.Register<AffidFromConfigurationFileProvider>();

			// AffidManager is the single IAffidProvider; the four concrete providers registered
			// above are there for it to resolve.
			container.Register<IAffidProvider, AffidManager>();
		}

		private void BootstrapPatchInfo(TinyIoCContainer container)
		{
			var patchInfo = InstallerPatchInfoReader.ReadFromFile(System.Reflection.Assembly.GetEntryAssembly().Location);
			// When the entry executable carries no patch info, an empty info object is registered
			// so that resolves still succeed.
			container.Register<IInstallerPatchInfo>(patchInfo.HasValue ? patchInfo.Value : InstallerPatchInfo.GetEmptyInfo());
		}
	}

	public class BootstrapResult
	{
		public BootstrapResult(IStatReporter statReporter, 
			IInstallerConfiguration currentConfig, 
			IInstallerFlow currentFlow, 
			IInstallerStartupArgs startupArgs)
		{
			StatReporter = statReporter;
			CurrentConfig = currentConfig;
			CurrentFlow = currentFlow;
			StartupArgs = startupArgs;
		}
		public IStatReporter StatReporter { get; }
		public IInstallerConfiguration CurrentConfig { get; }
		public IInstallerFlow CurrentFlow { get; }
		public IInstallerStartupArgs StartupArgs { get; }
	}
}
