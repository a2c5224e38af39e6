/*
 * Runs the update check against a separate server process started under mono on a free local port,
 * serving product folders from a temporary data folder. The program reaches that server because
 * both http_proxy and the default web proxy point at its port. The constructor blocks on the
 * server's first output line so no test talks to it early, and Dispose kills it and clears the
 * variable. The tests cover initialization, the updatable check, listing files and comparing them
 * with local ones, downloading through the private downloader, logging, and the live-update
 * window's stop behaviour.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LorsaRix.Update;
using Xunit;

namespace LorsaRix.Tests
{
    /// <summary>
    /// The live check's steps as updateFromFB joins them, against the update site's stand-in
    /// reached through http_proxy as the program reaches it.
    /// </summary>
    public class UpdateServerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own data folder, local
        /// app data folder and server. Each subfolder here is a product served under its ID, and
        /// the server writes log.txt here too.
        /// </summary>
        readonly string data = Helpers.NewFolder();
        readonly string localAppData = Helpers.NewLocalAppData();
        readonly Process server;
        readonly string proxy;

        public UpdateServerTests()
        {
            // The free port is found and then released before the server binds it.
            int port = FreePort();
            server = Process.Start(new ProcessStartInfo("mono", Path.Combine(Helpers.ProjectOutput(Path.Combine("stubs", "UpdateServer")), "UpdateServer.exe") + " " + port + " " + data)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The server prints a line once it is ready, and reading that line blocks until then.
            server.StandardOutput.ReadLine();
            proxy = "http://127.0.0.1:" + port;
            // The proxy is set both as the environment variable and as WebRequest's default, so
            // requests take this route whichever of the two they consult.
            UseProxy(proxy);
        }

        public void Dispose()
        {
            server.Kill();
            // Only the variable is cleared; WebRequest.DefaultWebProxy keeps its value until the
            // next constructor replaces it.
            Environment.SetEnvironmentVariable("http_proxy", null);
        }

        [Fact]
        public void Check_FindsChangedFiles_DownloadsThem_AndLogsTheUpdate()
        {
            string product = Path.Combine(data, "P2");
            string program = Helpers.NewFolder();
            // same.txt has the same content and old timestamp on both sides, so it counts as
            // unchanged. new.txt exists only on the server, and sub/changed.txt differs in both
            // content and time.
            var old = new DateTime(2020, 5, 1, 10, 0, 0);
            Write(product, "same.txt", "same", old);
            Write(product, "new.txt", "new", DateTime.Now);
            Write(product, Path.Combine("sub", "changed.txt"), "changed", DateTime.Now);
            Write(program, "same.txt", "same", old);
            Write(program, Path.Combine("sub", "changed.txt"), "old", old);
            IUpdate.InitializeUpdate(new UpdateSetting { AppName = "U2", ProductID = "P2", AppVersion = new Version(1, 0) });

            Assert.False(IUpdate.IsNotUpdatable());
            List<UpdateFile> serverFiles = IUpdate.UpdateFiles();
            Assert.Equal(3, serverFiles.Count);
            // Except with UpdateFileComparer keeps the server entries that have no matching local
            // entry, here two of the three.
            List<UpdateFile> changed = serverFiles.Except(IUpdate.GetAllFilez(program, program), new UpdateFileComparer()).ToList();
            Assert.Equal(new[] { "new.txt", Path.Combine("sub", "changed.txt") }, changed.Select(f => f.FileNamePath).OrderBy(n => n));

            // Downloads land in the app's Updates folder under local app data, keeping paths
            // relative to the product folder.
            Assert.True(Download(changed));
            string updates = Path.Combine(localAppData, "LorsaRix", "U2", "Updates");
            Assert.Equal(new[] { "new.txt", Path.Combine("sub", "changed.txt") },
                Directory.GetFiles(updates, "*", SearchOption.AllDirectories).Select(f => f.Substring(updates.Length + 1)).OrderBy(n => n));
            Assert.Equal("changed", File.ReadAllText(Path.Combine(updates, "sub", "changed.txt")));
            foreach (UpdateFile file in changed)
            {
                // Downloaded files must carry the server's modification time, compared to the
                // whole second through the sortable "s" format.
                Assert.Equal(file.ModificationDate.ToString("s"), File.GetLastWriteTime(Path.Combine(updates, file.FileNamePath)).ToString("s"));
            }

            Assert.Equal("true", IUpdate.LogUpdate(new UpdateCounter { ProductName = "U2", NewVersion = "2.0.0.0" }));
            // The server logs the request body, and fields the test never set are sent as empty
            // strings.
            Assert.Contains("logupdate {\"PCname\":\"\",\"LicenseID\":\"\",\"Schoolname\":\"\",\"ProductName\":\"U2\"", File.ReadAllText(Path.Combine(data, "log.txt")));
        }

        [Fact]
        public void Check_RefusesUnknownProduct_EscapingNames_RemovedFiles_AndAnUnreachableServer()
        {
            Write(Path.Combine(data, "P3"), "a.txt", "a", DateTime.Now);
            IUpdate.InitializeUpdate(new UpdateSetting { AppName = "U3", ProductID = "Unknown", AppVersion = new Version(1, 0) });
            // A product ID with no folder on the server makes the check report that the app is not
            // updatable.
            Assert.True(IUpdate.IsNotUpdatable());

            IUpdate.InitializeUpdate(new UpdateSetting { AppName = "U3", ProductID = "P3", AppVersion = new Version(1, 0) });
            UpdateFile file = IUpdate.UpdateFiles().Single();
            // A name that climbs out with ".." must be refused, and nothing may be written beside
            // the Updates folder.
            file.FileNamePath = ".." + Path.DirectorySeparatorChar + "a.txt";
            Assert.False(Download(new List<UpdateFile> { file }));
            Assert.False(File.Exists(Path.Combine(localAppData, "LorsaRix", "U3", "a.txt")));

            // A file removed from the server after the list was fetched: the download fails and ends.
            file.FileNamePath = "a.txt";
            File.Delete(Path.Combine(data, "P3", "a.txt"));
            // Running on a task with a 30-second limit means a download that hangs on the missing
            // file fails the test instead of blocking it.
            Task<bool> download = Task.Run(() => Download(new List<UpdateFile> { file }));
            Assert.True(download.Wait(30000));
            Assert.False(download.Result);

            // Pointing the proxy at another unused port leaves the server unreachable. The check
            // then reports not updatable, and the file list comes back empty instead of throwing.
            UseProxy("http://127.0.0.1:" + FreePort());
            Assert.True(IUpdate.IsNotUpdatable());
            Assert.Empty(IUpdate.UpdateFiles());
        }

        [Fact]
        public void LiveUpdate_StoppedWhileItsCheckRuns_StaysOffUntilTheCheckReturns()
        {
            IUpdate.InitializeUpdate(new UpdateSetting { AppName = "U4", ProductID = "P4", AppVersion = new Version(1, 0) });
            var reached = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            // The handler holds the check inside its licence-status step, after signalling
            // reached, so the test can act while the check is still running.
            IUpdate.getLicStatEventHandler hold = (sender, args) => { reached.Set(); release.Wait(); return new UpdateCounter(); };
            IUpdate.getLicenseStatus += hold;
            try
            {
                zProgress held;
                using (var ui = new UpdateUI())
                {
                    ui.Show();
                    ui.LiveUpdateBtn.PerformClick();
                    Assert.True(Helpers.PumpUntil(() => reached.IsSet));
                    // The running check's progress object is kept so that its replacement can be
                    // detected once the check returns.
                    held = IUpdate.myProgress;

                    // Stopping while the held check still runs must leave Live Update disabled,
                    // and a further click must not start another run.
                    ui.StopBtn.PerformClick();

                    Assert.False(ui.LiveUpdateBtn.Enabled);
                    ui.LiveUpdateBtn.PerformClick();
                    Assert.False(ui.StopBtn.Visible);
                }
                release.Set();
                // myProgress is replaced only after release lets the held check return.
                Assert.True(Helpers.PumpUntil(() => IUpdate.myProgress != held));
            }
            finally
            {
                // Releasing again here keeps the check thread from staying blocked if an assertion
                // failed earlier; setting an event that is already set changes nothing.
                release.Set();
                IUpdate.getLicenseStatus -= hold;
            }
        }

        static bool Download(List<UpdateFile> files)
        {
            // The downloader is private and static, so it is found and invoked through reflection,
            // and its boxed result is cast back to bool.
            return (bool)typeof(IUpdate).GetMethod("downloadUPDFilesFB", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { files });
        }

        static void Write(string folder, string name, string text, DateTime modified)
        {
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            // The timestamp is set after writing, because writing the file would overwrite it.
            File.SetLastWriteTime(path, modified);
        }

        static void UseProxy(string url)
        {
            Environment.SetEnvironmentVariable("http_proxy", url);
            WebRequest.DefaultWebProxy = new WebProxy(url);
        }

        static int FreePort()
        {
            // Port 0 asks the operating system for any free port; the listener is stopped so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
