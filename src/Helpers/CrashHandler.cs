/*
 * Reports crashes of a WPF application. The constructor configures the shared Exceptionless client
 * and subscribes to the dispatcher's and the AppDomain's unhandled-exception events. Either event
 * reports a crash stat when a reporter is attached, logs the exception, and shuts down: handlers
 * are removed, the Exceptionless client is shut down and its queue processed, then the application
 * is closed. Dispose takes the same shutdown path, while AppendStaticInfo and AppendStatReporter
 * can be called after construction to enrich later reports.
 */
using Installer.Core.Helpers.Log;
using Installer.Core.InstallerConfiguration;
using Installer.Core.StatReporter;
using Exceptionless;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Installer.Core.Helpers
{
    public class CrashHandler : IDisposable
    {
        private static ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly Application _app;
        private readonly AppDomain _domain;
        /// <summary>
        /// This stays null until AppendStatReporter is called, so crashes before then are logged
        /// but not counted.
        /// </summary>
        private IStatReporter _statReporter;

        public CrashHandler(Application app, AppDomain domain)
        {
            _app = app;
            _domain = domain;
            SubscribeOnCrash();
        }

        public void AppendStaticInfo(IInstallerConfiguration config)
        {
            // These values go into the client's default data, so they accompany every event sent
            // afterwards, and the computer id also becomes the user identity.
            ExceptionlessClient.Default.Configuration.DefaultData["Affid"] = config.Affid;
            ExceptionlessClient.Default.Configuration.DefaultData["BundleId"] = config.BundleId;
            ExceptionlessClient.Default.Configuration.DefaultData["CompId"] = config.CompId;

            ExceptionlessClient.Default.Configuration.SetUserIdentity(config.CompId, Environment.UserName);
        }

        private void SubscribeOnCrash()
        {
            ConfigureExceptionless();
            _app.DispatcherUnhandledException += OnAppDispatcherUnhandledException;
            _domain.UnhandledException += OnDomainUnhandledException;
        }

        private void UnsubscribeOnCrash()
        {
            try
            {
                _app.DispatcherUnhandledException -= OnAppDispatcherUnhandledException;
                _domain.UnhandledException -= OnDomainUnhandledException;

                // Shutdown and queue processing share one try, so a failure in either is only
                // logged as a warning.
                ExceptionlessClient.Default.Shutdown(AppDomain.CurrentDomain);
                ExceptionlessClient.Default.ProcessQueue();

            }
            catch (Exception e)
            {
                _logger.Warn(e, "Failed to Shutdown ExceptionlessClient.");
            }
        }

        private void OnDomainUnhandledException(object o, UnhandledExceptionEventArgs args)
        {
            _statReporter?.ReportStat(Stat.InstallerCrashed);
            // ExceptionObject need not be an Exception, so any other object is logged through its
            // string form.
            if (args.ExceptionObject is Exception)
            {
                _logger.Error((Exception)args.ExceptionObject, "AppDomain UnhandledException.");
            }
            else
            {
                _logger.Error($"AppDomain UnhandledException (Unknown type exception). Exception info: {args.ExceptionObject.ToString()}");
            }
            TryShutdown();
        }

        private void OnAppDispatcherUnhandledException(object o, DispatcherUnhandledExceptionEventArgs args)
        {
            _statReporter?.ReportStat(Stat.InstallerCrashed);
            _logger.Error(args.Exception, "DispatcherUnhandledException.");
            TryShutdown();
        }

        /// <summary>
        /// Errors while shutting down are logged and swallowed, so a crash path does not raise a
        /// second exception from here.
        /// </summary>
        private void TryShutdown()
        {
            try
            {
                // Handlers are removed before the application closes, so an exception raised
                // during shutdown does not re-enter them; removing them again when Dispose follows
                // a crash has no effect.
                UnsubscribeOnCrash();
                _app.Shutdown();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private static void ConfigureExceptionless()
        {
            try
            {
                ExceptionlessClient exceptionlessClient = ExceptionlessClient.Default;
                exceptionlessClient.Configuration.ApiKey = "YOUR_EXCEPTIONLESS_API_KEY";
                exceptionlessClient.Configuration.SetVersion(System.Reflection.Assembly.GetEntryAssembly().GetName().Version ?? new Version(1, 0, 0, 0));
                var validationResult = exceptionlessClient.Configuration.Validate();
                // With an invalid configuration the method returns before Register, so the client
                // is not registered.
                if (!validationResult.IsValid)
                {
                    _logger.Warn(
                        $"Failed to initialize ExceptionlessClient. ValidateResult message: {string.Join("; ", validationResult.Messages)}");
                    return;
                }
                _logger.Info("Successfully initialize ExceptionlessClient.");
                exceptionlessClient.Register(false);
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Failed to initialize ExceptionlessClient.");
            }
        }

        public void Dispose()
        {
            TryShutdown();
        }

        /// <summary>
        /// The reporter can be set at any time, because the handlers read the field only when an
        /// exception arrives.
        /// </summary>
        public void AppendStatReporter(IStatReporter statReporter)
        {
            _statReporter = statReporter;
        }
    }
}
