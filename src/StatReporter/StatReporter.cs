/*
 * Sends tracking events to the stat server as HTTP GET requests without blocking the caller.
 * ReportStat builds the full track URL at once, then starts a background task that sends it
 * through Retry.ExecuteWithRetry. HandleNewTask wraps each task in a logging continuation and
 * keeps it in a shared set until it ends. OnceReportStat drops names this instance has already
 * sent. Flush waits for whatever is still in flight, so calling it before exit lets pending
 * reports finish.
 */
using Installer.Core.Helpers;
using Installer.Core.Helpers.Log;
using Installer.Core.InstallerConfiguration;
using Installer.Core.XmlContracts;
using Installer.Core.XmlContracts.Products;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Installer.Core.StatReporter
{
    public class StatReporter : IStatReporter
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        private readonly IHttpWebHelper _httpWebHelper;

        private string _installerProdId;
        private readonly string _installerVer;

        private readonly string _mainProdId;
        private readonly string _mainProdVersion;

        private readonly string _stepName;

        private readonly string _computerId;
        private readonly string _bundleId;

        private readonly string _affid;

        /// <summary>
        /// Holds names already passed to OnceReportStat. The set only grows, so that method sends
        /// each name at most once per instance, even if the first send failed.
        /// </summary>
        private readonly HashSet<string> _uniqueStat = new HashSet<string>();
        /// <summary>
        /// Holds the logging continuations of reports still in flight, guarded by
        /// _runningReportTasksLock; Flush takes a snapshot of it.
        /// </summary>
        private readonly HashSet<Task> _runningReportTasks = new HashSet<Task>();
        private readonly object _runningReportTasksLock = new object();

        public StatReporter(IInstallerConfiguration configuration, IHttpWebHelper webHelper, Bundle bundle)
        {
            _httpWebHelper = webHelper;

            _installerProdId = DomainsAndConstants.StatProductId;

            _stepName = DomainsAndConstants.StatInstallerStepName;
            // The entry assembly's version is sent as custom1 in every URL.
            _installerVer = Assembly.GetEntryAssembly().GetName().Version.ToString();

            _computerId = configuration.CompId;
            _affid = configuration.Affid;

            // Empty when the bundle has no product list or no critical product.
            _mainProdVersion = GetMainProductVersionFromBundle(bundle);
            _mainProdId = configuration.MainProductId;

            _bundleId = configuration.BundleId;
        }

        public void ReportStat(string substepName)
        {
            // The URL and its timestamp are built on the caller's thread before the task starts,
            // so the timestamp marks when the event was reported, not when a retried request
            // finally went out.
            string getUrl = GetFormattedStatMessageUrl(substepName);

            Task task = TaskEx.Run(async () =>
            {
                try
                {
                    // Only WebException is caught here. Any other exception faults the task, and
                    // the continuation added in HandleNewTask logs it.
                    await Retry.ExecuteWithRetry(() => _httpWebHelper.GetData(getUrl));
                    _logger.Info(string.Format("reported {0} step", substepName));
                }
                catch (WebException e)
                {
                    //ignore it just start upload of the next stat
                    _logger.Error(e, string.Format("failed to report step {0}, WebException occurred", substepName));
                }
            });

            HandleNewTask(task);
        }

        public void OnceReportStat(string substepName)
        {
            lock (_runningReportTasks)
            {
                // The check and the add happen under one lock, so two threads reporting the same
                // name at once send it only one time.
                if (_uniqueStat.Contains(substepName))
                    return;

                else
                {
                    _uniqueStat.Add(substepName);
                    ReportStat(substepName);
                }
            }
        }

        private string GetFormattedStatMessageUrl(string substepName)
        {
            // Whole seconds since the Unix epoch; the cast truncates, so 99.9 seconds becomes 99.
            long seconds = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

            string statUrlMain = string.Format("http://{0}/tracker/v1/track?step={1}&substep={2}&affid={3}&bundleId={4}",
                                            DomainsAndConstants.StatDomain, _stepName, substepName, _affid, _bundleId);

            // prodID carries the configured main product id, version the critical product's
            // version, and custom1 the installer's own version.
            string statUrlPostfix = string.Format("&device_id={0}&prodID={1}&version={2}&custom1={3}&timestamp={4}",
                                            _computerId, _mainProdId, _mainProdVersion, _installerVer, seconds);

            return statUrlMain + statUrlPostfix;
        }

        public void Flush()
        {
            Task[] tasks;
            // Copies the set under the lock, so tasks that finish during the wait can remove
            // themselves without changing the array being waited on.
            lock (_runningReportTasksLock)
                tasks = _runningReportTasks.ToArray();

            try
            {
                // Waits on the logging continuations, which end after the reports they wrap; with
                // no pending tasks, WaitAll returns at once.
                Task.WaitAll(tasks);
            }
            catch(Exception e)
            {
                _logger.Error(e, "Flush");
            }
        }

        private static string GetMainProductVersionFromBundle(Bundle bundle)
        {
            string mainProductVersion;
            
            try
            {
                // First throws InvalidOperationException when no product is critical; that is
                // caught below and yields an empty version. A null Products list yields null
                // through ?. and also ends as empty.
                Product mainProduct = bundle.Products?.First(product => product.IsCritical);
                mainProductVersion = mainProduct?.Version;
            }
            catch (InvalidOperationException)
            {
                _logger.Warn("Bundle contains more than one critical product. Cannot specify main product affid in stat info.");
                return string.Empty;
            }

            return mainProductVersion ?? string.Empty;
        }

        /// <param name="task">Must already be in running state.</param>
        private void HandleNewTask(Task task)
        {
            // The stored task is the continuation, not the report itself. It observes and logs any
            // fault of the report, so the fault is not left unobserved.
            task = task.ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    _logger.Error(t.Exception, "Task handled exception");
                }
            });

            // The task is added before HandleFinishedTask is attached. If the continuation has
            // already finished, the removal still runs after the add, so the set never keeps a
            // finished task.
            lock (_runningReportTasksLock)
            {
                _runningReportTasks.Add(task); 
            }

            task.ContinueWith(HandleFinishedTask);
        }

        private void HandleFinishedTask(Task task)
        {
            lock (_runningReportTasksLock)
            {
                _runningReportTasks.Remove(task);
            }
        }
    }
}
