/*
 * On uninstall, finds the installed product's executable, launches it in chat mode and reports the
 * outcome as statistics. If the chat confirms it started, the installer shuts down. The product is
 * the bundle entry named in the startup arguments, and its folder comes from the configuration
 * manager, with the default installation path as a fallback. Confirmation is a global named event
 * that the installer waits on after the launch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Installer.Core.Helpers.Log;
using Installer.Core.InstallerConfiguration;
using Installer.Core.StatReporter;
using Installer.Core.ViewModels;
using Installer.Core.XmlContracts;
using Installer.Core.XmlContracts.Products;

namespace Installer.Core.Helpers.SylaTixHelpers
{
	public class SylaTixChatLauncher
	{
		private readonly IConfigurationManager _configurationManager;
		private readonly Bundle _bundle;
		private readonly IStatReporter _statReporter;
		private readonly string _productName;
		protected readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		public SylaTixChatLauncher(IConfigurationManager configurationManager, Bundle bundle, IInstallerStartupArgs installerStartupArgs, IStatReporter statReporter)
		{
			_configurationManager = configurationManager;
			_bundle = bundle;
			_statReporter = statReporter;
			_productName = installerStartupArgs?.ProductName;
		}

		public void SendStat()
		{
			// The close statistic is sent only when no process with the product's name is running.
			if(!ProcessHelper.IsProcessExist(_productName))
				_statReporter.ReportStat(Stat.UninstallClientClosed);
		}

		public void TryStartChat()
		{
			try
			{
				var sylaTixExePath = GetSylaTixExePath();
				if (!string.IsNullOrEmpty(sylaTixExePath) && File.Exists(sylaTixExePath))
				{
					// The event is created before the process starts, so a signal sent right after
					// launch is not missed.
					using var eventWaitHandle = WaitHandleUtil.CreateGlobal("SylaTixUninstallChatStarted");

					Process.Start(sylaTixExePath, "/chat /uninstall /autorun");
					Logger.Info($"Starting {sylaTixExePath} /chat /uninstall /autorun process");
					// Waits up to 10 seconds for the signal; a timeout reports a failed start and
					// leaves the installer running.
					if (eventWaitHandle.WaitOne(10000))
					{
						_statReporter.ReportStat(Stat.UninstallChatStarted);
						MainWindowViewModel.Instance.UIManager.RequestAppShutdown();
					}
					else
					{
						_statReporter.ReportStat(Stat.UninstallStartChatFailed);
					}
				}
			}
			catch (Exception e)
			{
				Logger.Error(e, "Failed to start chat.");
				ExceptionlessExt.SendToExceptionless(e, "Failed to start chat.");
			}
		}

		private string GetSylaTixExePath()
		{
			// Any failure, including a product missing from the bundle, yields an empty string,
			// which TryStartChat treats as nothing to launch.
			var executableFilePath = string.Empty;
			try
			{
				var product = GetProductToUninstall();
				var installedProductPath = _configurationManager.GetInstalledProductPath(product?.Name);
				// Example: a product Foo with no recorded path gives the default installation path
				// joined with Foo.exe.
				executableFilePath = Path.Combine(
					string.IsNullOrEmpty(installedProductPath) ? ApplicationPathes.DefaultInstallationPath : installedProductPath,
					$"{product?.Name}.exe");
			}
			catch (Exception e)
			{
				Logger.Error(e, "Failed to create SylaTix.exe path");
			}
			return executableFilePath;
		}
		private Product GetProductToUninstall()
		{
			var product = _bundle.Products.FirstOrDefault(x => x.Name == _productName);

			if (product == null)
				throw new ArgumentException($"There are no product {_productName} in bundle {_bundle.Id}.", nameof(_productName));

			return product;
		}
	}
}
