/*
 * Statistics reach the tracking server as the track URL, and log lines keep their format.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Installer.Core.Helpers.Log;
using Installer.Core.StatReporter;
using Xunit;

namespace Installer.Core.Tests
{
    public class StatAndLogTests : IDisposable
    {
        private readonly TestEnvironment _env = new TestEnvironment();

        public void Dispose() => _env.Dispose();

        [Fact]
        public void StatIsSentWithTheBundleAndComputer()
        {
            _env.WriteBundle();
            // The affid "42" passed on the command line appears in the tracked query below.
            var boot = TestEnvironment.Bootstrap("/affid=42");
            boot.StatReporter.ReportStat(Stat.InstallStart);
            boot.StatReporter.OnceReportStat(Stat.RefInstall);
            // A second OnceReportStat of the same stat sends nothing, so two track requests
            // arrive, not three.
            boot.StatReporter.OnceReportStat(Stat.RefInstall);
            // Flush runs before Requests is read, so the queued stats have reached the server.
            boot.StatReporter.Flush();

            var tracked = _env.Requests.Where(x => x.StartsWith("/tracker/v1/track?")).ToList();
            Assert.Equal(3 - 1, tracked.Count);
            var install = tracked.Single(x => x.Contains("substep=InstallStart"));
            // The query keeps a fixed field order: step, substep, affid and bundleId, then
            // device_id, product id, version and custom1, with timestamp last.
            Assert.Contains("step=Installer&substep=InstallStart&affid=42&bundleId=TestBundle", install);
            Assert.Contains($"&device_id={boot.CurrentConfig.CompId}&prodID=SylaTixId&version=1.0.0.0&custom1=", install);
            Assert.Matches(@"&timestamp=\d+$", install);
        }

        [Fact]
        public void LogLineHasTimeLevelLoggerAndMessage()
        {
            var file = Path.GetTempFileName();
            // The formatted listener writes to the temporary file once it is added to
            // Trace.Listeners. finally removes it and closes it, so the file can be read and
            // deleted.
            var listener = new FormattedTraceLogger(file);
            Trace.Listeners.Add(listener);
            try
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(new InvalidOperationException("boom"), "Failed");
                // Only the first line, the Error entry, is checked. The empty Info line just has
                // to be written without failing.
                logger.Info("");
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                listener.Close();
            }
            var line = File.ReadAllLines(file).First();
            File.Delete(file);
            // The line reads time with four fraction digits, level, class name and message, joined
            // by "|". The exception follows after " Exception details: ".
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{4}\|Error\|StatAndLogTests\|Failed Exception details: System.InvalidOperationException: boom", line);
        }
    }
}
