/*
 * Shared ground for the tests: a local HttpListener standing for the download and tracking
 * servers (INSTALLER_STAT_DOMAIN points at it), packages made as tar archives, the bundle.xml an
 * install reads, and clean-up of every folder, file and registry key the installer writes. The
 * tests share ApplicationPathes, the Mono registry and TinyIoCContainer.Current, so they run
 * serially.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Installer.Core.Helpers;
using Installer.Core.Helpers.DI;
using Installer.Core.Helpers.Progress;
using Installer.Core.InstallerFlow;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.Core.Tests
{
    /// <summary>
    /// Each test builds one of these and disposes it, so the server, the environment variable, the
    /// trace listener and the written data last only for that test.
    /// </summary>
    public class TestEnvironment : IDisposable
    {
        /// <summary>
        /// The registry root that tests and bundle actions write under. It is the same subtree that
        /// Cleanup deletes.
        /// </summary>
        public const string TestKey = @"HKEY_CURRENT_USER\Software\Dorvato";
        private readonly HttpListener _listener = new HttpListener();
        private readonly StringWriter _log = new StringWriter();
        /// <summary>
        /// Added to Trace.Listeners in the constructor and removed in Dispose, so Log holds only
        /// this test's trace output.
        /// </summary>
        private readonly TraceListener _logListener;

        public TestEnvironment()
        {
            // Cleanup runs first as well, so files or keys left by an aborted earlier run cannot
            // affect this test.
            Cleanup();
            // Binding port 0 lets the system pick a free port. The probe is stopped so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            // A background thread, so a still-blocked GetContext does not keep the test process
            // alive.
            new Thread(Serve) { IsBackground = true }.Start();
            // The stat reporter reads this variable, so tracking requests reach the local server
            // and land in Requests.
            Environment.SetEnvironmentVariable("INSTALLER_STAT_DOMAIN", $"127.0.0.1:{Port}");
            // Cleanup deleted the data folder's parent, so the folder is created again for the log
            // and configuration files.
            Directory.CreateDirectory(ApplicationPathes.InstallerDataFolder);
            _logListener = new TextWriterTraceListener(_log);
            Trace.Listeners.Add(_logListener);
        }

        public string Log => _log.ToString();

        public int Port { get; }

        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

        /// <summary>
        /// For each path, how many 500 answers come before the file is served. For example, 2 gives
        /// two failures, then the body.
        /// </summary>
        public ConcurrentDictionary<string, int> FailuresLeft { get; } = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Holds the path and query of every request in arrival order, tracking calls included.
        /// </summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// Runs on the server's thread before a request is answered.
        /// </summary>
        public Action<string> BeforeAnswer { get; set; }

        public string InstallFolder => Path.GetFullPath(ApplicationPathes.DefaultInstallationPath);

        /// <summary>
        /// The bundle.xml location beside the test assembly's base folder. Program.Main reads the
        /// bundle from there.
        /// </summary>
        public static string BundleBesideInstaller => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bundle.xml");

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // After Close, GetContext throws, and the catch ends the thread.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var path = context.Request.Url.AbsolutePath;
                // Recorded before BeforeAnswer and before any answer, so even failed or dropped
                // requests show up in Requests.
                Requests.Enqueue(context.Request.Url.PathAndQuery);
                BeforeAnswer?.Invoke(path);
                try
                {
                    byte[] body;
                    int failures;
                    // Tracking requests always get an empty 200 and never use FailuresLeft or
                    // Files.
                    if (path == "/tracker/v1/track")
                        context.Response.StatusCode = 200;
                    else if (FailuresLeft.TryGetValue(path, out failures) && failures > 0)
                    {
                        // Counts down one failure per request until it reaches 0.
                        FailuresLeft[path] = failures - 1;
                        context.Response.StatusCode = 500;
                    }
                    else if (Files.TryGetValue(path, out body))
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    else
                        context.Response.StatusCode = 404;
                    // Closing the response sends it, and a status without a body goes out as is.
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client went away, as a cancelled download does.
                }
            }
        }

        /// <summary>
        /// This matches the bundle's Url once "{Version}" is replaced with the version, so a
        /// package served here is the one an install downloads.
        /// </summary>
        public static string PackagePath(string version) => $"/packages/{version}/SylaTix32.msi";

        /// <summary>
        /// Serves a package of the given version whose files are name/content pairs.
        /// </summary>
        public void ServePackage(string version, params string[] namesAndContents)
        {
            var source = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pkg-" + Guid.NewGuid())).FullName;
            // Entries come in name/content pairs, so an odd-length array runs past its end on i +
            // 1.
            for (var i = 0; i < namesAndContents.Length; i += 2)
            {
                var file = Path.Combine(source, namesAndContents[i]);
                // Names such as "bin/SylaTix.dll" need their subfolder created first.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, namesAndContents[i + 1]);
            }
            var tar = source + ".tar";
            // Archives the folder contents as "." so the entries are relative paths. This needs
            // tar on the PATH, and the process is waited on before the archive is read.
            Process.Start(new ProcessStartInfo("tar", $"-cf \"{tar}\" -C \"{source}\" .") { UseShellExecute = false }).WaitForExit();
            // The tar bytes are served under the package path, and both temporary copies are then
            // removed.
            Files[PackagePath(version)] = File.ReadAllBytes(tar);
            Directory.Delete(source, true);
            File.Delete(tar);
        }

        public void WriteBundle(string version = "1.0.0.0")
        {
            // "{{Version}}" in this interpolated string gives a literal "{Version}" in the Url.
            // Only the Version attribute takes the version argument.
            File.WriteAllText(BundleBesideInstaller, $@"<Bundle Id=""TestBundle"" Affid=""bundle-affid"">
  <Products>
    <Product Name=""SylaTix"" Version=""{version}"" Id=""SylaTixId"" IsCritical=""true""
             Url=""http://127.0.0.1:{Port}/packages/{{Version}}/SylaTix32.msi"">
      <PreInstallActions>
        <RegistryValueAction Key=""{TestKey}\Tests"" Name=""PreAction"" Value=""ran"" />
      </PreInstallActions>
      <PostInstallActions>
        <OpenUrlAction Url=""http://127.0.0.1:{Port}/welcome"" />
      </PostInstallActions>
    </Product>
  </Products>
</Bundle>");
        }

        public static BootstrapResult Bootstrap(string args)
        {
            return new InstallerBootstrapper().Bootstrap(args);
        }

        public static InstallerResult Run(IInstallerFlow flow, CancellationToken ct = default(CancellationToken))
        {
            using (var progress = new TotalProgressReporter(new Progress()))
            {
                // Blocks until the flow finishes, and disposes the progress reporter afterwards.
                return flow.RunFlowAsync(ct, progress).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Installs version 1.0.0.0 with a file bin/SylaTix.dll, as a user's first run does.
        /// </summary>
        public void InstallFirstVersion()
        {
            ServePackage("1.0.0.0", "bin/SylaTix.dll", "one");
            WriteBundle();
            var boot = Bootstrap("/install /silent");
            Run(boot.CurrentFlow);
            // Flushes the install's stats so they reach the server before the calling test goes
            // on.
            boot.StatReporter.Flush();
        }

        private void Cleanup()
        {
            // Deletes the parents of the data and install folders, so everything under them goes.
            var dataRoot = Path.GetDirectoryName(ApplicationPathes.InstallerDataFolder);
            foreach (var folder in new[] { dataRoot, Path.GetDirectoryName(InstallFolder) })
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            File.Delete(BundleBesideInstaller);
            // false means a missing key is not an error, because the first Cleanup can run before
            // any key exists.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Dorvato", false);
        }

        public void Dispose()
        {
            // Closing the listener ends the Serve loop, and Cleanup runs last, after the variable
            // is cleared.
            _listener.Close();
            Trace.Listeners.Remove(_logListener);
            Environment.SetEnvironmentVariable("INSTALLER_STAT_DOMAIN", null);
            Cleanup();
        }
    }
}
