/*
 * Windows Installer progress records become a percentage, and operations add up to one total.
 */
using System.Collections.Generic;
using InstallManager.Msi;
using Installer.Core.Helpers.Progress;
using Xunit;

namespace Installer.Core.Tests
{
    public class ProgressTests
    {
        [Fact]
        public void MsiRecordsAddUpToTheTotal()
        {
            var totals = new List<int>();
            var progress = new Progress();
            using (var reporter = new TotalProgressReporter(progress))
            {
                // Two operations share the total, so each one counts for half of it.
                reporter.InitInstallFlow(2);
                // Subscribes after InitInstallFlow, so totals holds only the values raised by the
                // reports below.
                reporter.TotalProgressChanged += totals.Add;
                // 50% of the first of two operations gives a total of 25, and SetCompleted raises
                // it to 50.
                progress.Report(50);
                progress.SetCompleted();

                var msi = new MsiProgressHelper(progress);
                // Each pair is a type-0 record with a tick total, then a type-2 record with a tick
                // step. RealProgress is the second operation's percent, and the total becomes 50
                // plus half of it, truncated: 16 gives 58, 41 gives 70, and 83 gives 91.
                msi.HandleMsiProgress(new MsiProgressMessage("1: 0 2: 200 3: 0 4: 0"));
                msi.HandleMsiProgress(new MsiProgressMessage("1: 2 2: 100 3: 0 4: 0"));
                Assert.Equal(16, msi.RealProgress);
                msi.HandleMsiProgress(new MsiProgressMessage("1: 0 2: 200 3: 0 4: 0"));
                msi.HandleMsiProgress(new MsiProgressMessage("1: 2 2: 50 3: 0 4: 0"));
                Assert.Equal(41, msi.RealProgress);
                msi.HandleMsiProgress(new MsiProgressMessage("1: 0 2: 10 3: 0 4: 0"));
                msi.HandleMsiProgress(new MsiProgressMessage("1: 2 2: 5 3: 0 4: 0"));
                Assert.Equal(83, msi.RealProgress);
                // A 20-tick step against a 10-tick total leaves RealProgress at 83, and no new
                // total is raised.
                msi.HandleMsiProgress(new MsiProgressMessage("1: 0 2: 10 3: 0 4: 0"));
                msi.HandleMsiProgress(new MsiProgressMessage("1: 2 2: 20 3: 0 4: 0"));
                Assert.Equal(83, msi.RealProgress);
                progress.Reset();
                // Reset, ReportComplete and SetCompleted finish the second operation at a total of
                // 100.
                msi.ReportComplete();
                progress.SetCompleted();
            }
            Assert.Equal(new[] { 25, 50, 58, 70, 91, 100 }, totals);
        }

        [Fact]
        public void OnlyProgressFieldsAreParsed()
        {
            // A field 1 value of 1 leaves ProgressMessageType null, but field 2 is still parsed
            // into Value. An empty record leaves both fields null.
            var actionInfo = new MsiProgressMessage("1: 1 2: 5 3: 1");
            Assert.Null(actionInfo.ProgressMessageType);
            Assert.Equal(5, actionInfo.Value);
            var empty = new MsiProgressMessage("");
            Assert.Null(empty.ProgressMessageType);
            Assert.Null(empty.Value);
        }
    }
}
