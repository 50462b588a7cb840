/*
 * The kernel32 calls reach the stand-in under Mono: the computer id and the parent process.
 */
using System.Diagnostics;
using System.IO;
using Installer.Core.Helpers;
using Installer.Core.Helpers.ComputerId;
using Xunit;

namespace Installer.Core.Tests
{
    public class Win32StandInTests
    {
        [Fact]
        public void ComputerIdComesFromTheSystemVolume()
        {
            Assert.Matches("^[0-9a-f]{32}:", new ComputerIdProvider().GetComputerId());
        }

        [Fact]
        public void ParentIsFoundInTheProcessSnapshot()
        {
            var stat = File.ReadAllText("/proc/self/stat");
            var parentId = int.Parse(stat.Substring(stat.LastIndexOf(')') + 4).Split(' ')[0]);

            Assert.Equal(parentId, Process.GetCurrentProcess().GetParent().Id);
        }
    }
}
