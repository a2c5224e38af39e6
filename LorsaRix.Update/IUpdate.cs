/*
 * Checks for, downloads and stages updates for the running program, then installs them on the next
 * start. Several update sources share the same pattern: a web API file list (the methods ending in
 * FB), loose files in a MEGA account, a MEGA version file plus zip, and a plain HTTP version file
 * plus zip. InitializeUpdate sets the Updates and Backup folders under LocalAppData. It then
 * either installs an update that is already staged or starts a ten-minute timer whose ticks log
 * usage and, with auto-update on, run updateFromFB on a BackgroundWorker. A finished download
 * writes a marker file named complete and offers an elevated relaunch. On that start
 * checkDownloaded sees the marker, moves the staged files over the program folder with backups,
 * and restarts. Progress lives in the shared myProgress object and reaches the UpdateUI form, when
 * one is open, through Invoke.
 */
namespace LorsaRix.Update
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Security.Principal;
    using System.Diagnostics;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using Ionic.Zip;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Text;
    using System.Net.Http;
    using CG.Web.MegaApiClient;
    using zControls;
    using System.Net.NetworkInformation;
    using System.Threading;
    using AltoHttp;

    /// <summary>
    /// All state is held in static fields, so there is one update session per process.
    /// InitializeUpdate has to run before any other member, because it sets AppSet and the folder
    /// paths that every other method combines with.
    /// </summary>
    public static class IUpdate
    {
        /// <summary>
        /// Replaced wholesale by InitializeUpdate; until then it is a default UpdateSetting, so
        /// members that read AppName, ProductID or the MEGA credentials depend on that call having
        /// happened.
        /// </summary>
        private static UpdateSetting AppSet = new UpdateSetting();


        /// <summary>
        /// Staging folder for downloads, LocalAppData plus AppName plus Updates. It is created if
        /// missing on every start and deleted as a whole after a successful installUpdatesFB.
        /// </summary>
        private static string updateFolder = string.Empty;
        /// <summary>
        /// Receives each program file that an install replaces. InitializeUpdate deletes and
        /// recreates it, so it only holds backups from an install done during the current process.
        /// </summary>
        private static string updateBackupFolder = string.Empty;
        private static string MEGA_UPDATEFOLDER = "ProductUpdates";
        private static string MEGA_PRODUCT_UPDATES_FOLDER = "https://mega.nz/folder/FOLDER_ID#FOLDER_KEY";

        /// <summary>
        /// Routes appended to webAddress: UpdateFiles posts to UPDATELINKSapi for the server file
        /// list, and IsNotUpdatable posts to ISUPDATINGapi for the server's updatability flag.
        /// </summary>
        private static string UPDATELINKSapi = "api/update/UpdateLinks";
        private static string ISUPDATINGapi = "api/update/IsUpdating";

        /// <summary>
        /// Base address of the web API. Every route is concatenated straight onto it, so it has to
        /// keep its trailing slash.
        /// </summary>
        private static string webAddress = "http://lorsarix.com/";
        /// <summary>
        /// Created once in startBackground. MyTim_Tick starts it only when it is not already busy,
        /// which keeps at most one timer-driven run going at a time.
        /// </summary>
        private static BackgroundWorker backgroundWorker1;
        /// <summary>
        /// Its token is handed to each MEGA node download in megaDownloadNodes. Cancelling this
        /// source makes the transfer in progress throw, which that method reports as false.
        /// </summary>
        private static System.Threading.CancellationTokenSource cancellation = new System.Threading.CancellationTokenSource();
        private static bool UpdateComplete = false;
        /// <summary>
        /// Byte counters behind the percentage in progressUpdate. totalBytes is the size of every
        /// server file that differs from the installed program. downloadedBytes starts at the part
        /// already staged and grows as chunks arrive.
        /// </summary>
        private static long downloadedBytes = 0;
        private static long totalBytes = 0;

        /// <summary>
        /// Shared run state. Each update method sets initialized to true on entry, re-checks it
        /// between steps, and returns as soon as it is false, replacing the object with a fresh
        /// zProgress when it stops. Clearing the flag from elsewhere therefore halts a run at its
        /// next check. progText is the status line mirrored into the form's label1.
        /// </summary>
        internal static zProgress myProgress = new zProgress();

        private static UpdateCounter UpdateDetails { get; set; }

        /// <summary>
        /// Reads the user setting spelled AutoUpate; MyTim_Tick only starts a background run while
        /// it is true.
        /// </summary>
        internal static bool AutoUpdate { get { return Properties.Settings.Default.AutoUpate; } }

        /// <summary>
        /// Resolved by name on every access, so it is null whenever no UpdateUI window is open. All
        /// UI work below is guarded by a null check or null-propagation for that reason.
        /// </summary>
        private static Form form
        {
            get { return Application.OpenForms["UpdateUI"]; }
        }

        /// <summary>
        /// Prefix for the plain HTTP downloads in updateAvailableWeb; version.txt and the zip name
        /// are appended to it directly.
        /// </summary>
        private static string baseURI { get; set; }

        /// <summary>
        /// Folder of this assembly's file. GetAllFiles strips this path plus a separator from each
        /// file name to make it relative, and updateFromFB uses it as both root and prefix for the
        /// installed file list.
        /// </summary>
        private static string AppDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Win32 volume query. getHardDDorMAC passes the system drive root and uses only the serial
        /// number output, with buffer sizes taken from the StringBuilder capacities; a zero return
        /// means the call failed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern long GetVolumeInformation(
            string PathName,
            StringBuilder VolumeNameBuffer,
            UInt32 VolumeNameSize,
            ref UInt32 VolumeSerialNumber,
            ref UInt32 MaximumComponentLength,
            ref UInt32 FileSystemFlags,
            StringBuilder FileSystemNameBuffer,
            UInt32 FileSystemNameSize);

        /// <summary>
        /// True when the current Windows token is in the built-in Administrators role. In that case
        /// checkDownloaded installs directly instead of relaunching with the runas verb.
        /// </summary>
        private static bool IsElevated
        {
            get
            {
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Host hook that supplies license details as an UpdateCounter. Callers fall back to a new
        /// empty UpdateCounter when no handler is attached; with several handlers, a multicast
        /// delegate call returns only the last handler's result.
        /// </summary>
        public static event getLicStatEventHandler getLicenseStatus;
        public delegate UpdateCounter getLicStatEventHandler(object sender, EventArgs args);

        /// <summary>
        /// Must run once at startup before anything else here. AppSet and both folder paths are set
        /// first, because checkDownloaded and everything after read them. Then either a staged
        /// update is installed and the process relaunches, or the background timer is started.
        /// </summary>
        public static void InitializeUpdate(UpdateSetting setting)
        {
            AppSet = setting;

            updateFolder = Path.Combine(Environment.GetEnvironmentVariable("LocalAppData"),
                "LorsaRix", AppSet.AppName, "Updates");

            updateBackupFolder = Path.Combine(Environment.GetEnvironmentVariable("LocalAppData"),
                "LorsaRix", AppSet.AppName, "Backup");

            // Created up front because every download and the complete marker are written below
            // it.
            if (!Directory.Exists(updateFolder))
            {
                Directory.CreateDirectory(updateFolder);
            }

            if (Directory.Exists(updateBackupFolder))
            {
                // Deleted and recreated on every start, so files backed up by an install in an
                // earlier process are gone once the program runs again.
                Directory.Delete(updateBackupFolder, true);
            }

            Directory.CreateDirectory(updateBackupFolder);

            // Returns false when nothing is staged, after the retry limit drops the marker, or
            // when installing or relaunching fails, and the timer is then started. The paths that
            // relaunch end the process from inside Restart.
            if (!checkDownloaded())
            {
                startBackground();
            }
            else
            {
                Restart(false);
            }
        }

        /// <summary>
        /// Arms a Windows Forms timer of 600000 ms, which is ten minutes. The first tick comes ten
        /// minutes after start, not immediately, and ticks arrive on the UI thread through the
        /// message loop. The worker is wired here once and reused by every tick.
        /// </summary>
        private static void startBackground()
        {
            var MyTim = new System.Windows.Forms.Timer
            {
                Interval = 600000
            };
            MyTim.Tick += new EventHandler(MyTim_Tick);
            backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.WorkerSupportsCancellation = true;
            backgroundWorker1.DoWork += backgroundWorker1_DoWork;
            backgroundWorker1.RunWorkerCompleted += backgroundWorker1_RunWorkerCompleted;
            MyTim.Start();
        }

        /// <summary>
        /// Gives the next tick a fresh progress object whose initialized flag is false, so DoWork
        /// will run again. It also replaces whatever state updateFromFB left behind after an
        /// exception.
        /// </summary>
        private static void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            myProgress = new zProgress();
        }

        /// <summary>
        /// Runs on a pool thread. It skips the run while myProgress.initialized is true, meaning
        /// another update run is still active. It swallows any exception, so a failed check never
        /// ends the worker with an error.
        /// </summary>
        private static void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!myProgress.initialized)
            {
                try
                {
                    updateFromFB();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// LogUser posts usage data on every tick whether or not auto-update is on. Because Forms
        /// timers tick on the UI thread, it blocks that thread until the HTTP call finishes. IsBusy
        /// keeps a new run from overlapping one still in progress.
        /// </summary>
        private static void MyTim_Tick(object sender, EventArgs e)
        {
            LogUser();
            if (AutoUpdate && !backgroundWorker1.IsBusy)
            {
                backgroundWorker1.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Starts a new copy of the entry program through the shell, which the runas verb requires,
        /// then ends this process. With runas Windows shows an elevation prompt. If the user
        /// declines, Process.Start throws, the exits below are never reached, and the exception
        /// goes to the caller.
        /// </summary>
        private static void Restart(bool elevatedMode = false)
        {
            var startInfo = new ProcessStartInfo(Assembly.GetEntryAssembly().Location);
            startInfo.UseShellExecute = true;
            if (elevatedMode)
            {
                startInfo.Verb = "runas";
            }
            Process.Start(startInfo);
            // Application.Exit closes the forms, and Environment.Exit then ends the process even
            // if other foreground threads are still running.
            Application.Exit();
            Environment.Exit(0);
        }

        /// <summary>
        /// Handles a staged update at startup, keyed on the complete marker in the Updates folder.
        /// An elevated process, or one started with any argument, installs right away and restarts.
        /// Otherwise the marker doubles as a relaunch counter, so elevation is requested only a
        /// limited number of times.
        /// </summary>
        private static bool checkDownloaded()
        {
            try
            {
                if (File.Exists(Path.Combine(updateFolder, "complete")))
                {
                    // GetCommandLineArgs includes the program path, so a length above 1 means at
                    // least one argument, such as the run2 argument the download paths pass when
                    // they relaunch.
                    if (IsElevated || Environment.GetCommandLineArgs().Length > 1)
                    {
                        installUpdatesFB();
                        Restart();
                        Environment.Exit(0);
                        return true;
                    }
                    else
                    {
                        int count = 0;
                        // The marker starts empty, and TryParse leaves count at 0 for that. Trace:
                        // empty content leads to writing 1 and an elevated relaunch, then 1
                        // becomes 2, and so on until the file holds 5. On that start count is
                        // above 4, so the marker is deleted and the staged files stay without it.
                        // Elevation is therefore requested at most five times.
                        int.TryParse(File.ReadAllText(Path.Combine(updateFolder, "complete")), out count);
                        if (count > 4)
                        {
                            File.Delete(Path.Combine(updateFolder, "complete"));
                            return false;
                        }
                        else
                        {
                            File.WriteAllText(Path.Combine(updateFolder, "complete"), (++count).ToString());
                            Restart(true);
                            return true;
                        }
                    }
                }
            }
            catch (Exception dl)
            {
                // Failures here, including a declined elevation prompt thrown out of Restart, are
                // shown to the user and fall through to false, so the program runs normally.
                MessageBox.Show(dl.Message, "Updates", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return false;
        }

        /// <summary>
        /// Downloads a URL to TargetPath in 1024-byte chunks, first sending a separate HEAD request
        /// to read Content-Length for the percentage. It returns true whenever it does not throw.
        /// Network and file errors are rethrown after the streams are closed in finally, so callers
        /// see failures as exceptions.
        /// </summary>
        private static bool DownloadFileWithProgress(string DownloadLink, string TargetPath, ProgressBar progress = null)
        {
            int download = 0;
            Stream stream = null;
            Stream fileStream = null;
            WebResponse response = null;
            HttpWebRequest request;
            double totalSize = 0;
            WebRequest webRequest;
            try
            {
                request = WebRequest.Create(DownloadLink) as HttpWebRequest;
                // WebRequest.Create gives a non-HTTP request for other schemes; the cast then
                // yields null, nothing is downloaded, and the method still returns true.
                if (request != null)
                {
                    // Both timeouts are infinite, so the calls wait as long as the connection
                    // stays open, which lets large packages finish on slow links.
                    request.Timeout = System.Threading.Timeout.Infinite;
                    request.ReadWriteTimeout = System.Threading.Timeout.Infinite;
                    request.AllowWriteStreamBuffering = true;

                    totalSize = 0;
                    // A second request object carries the HEAD call, since a request can be sent
                    // only once; the GET below uses the first one.
                    webRequest = WebRequest.Create(new Uri(DownloadLink));
                    webRequest.Method = "HEAD";
                    {
                        using (WebResponse webResponse = webRequest.GetResponse())
                        {
                            totalSize = Convert.ToDouble(webResponse.Headers.Get("Content-Length"));
                        }
                    }

                    response = request.GetResponse();
                    if (response != null)
                    {
                        stream = response.GetResponseStream();
                        fileStream = File.Create(TargetPath);

                        byte[] buf = new byte[1024];
                        int size = 0;
                        do
                        {
                            // Read returns 0 at the end of the stream. That final empty write is
                            // harmless, and the while condition then ends the loop.
                            size = stream.Read(buf, 0, buf.Length);
                            fileStream.Write(buf, 0, size);
                            download = download + size;
                            // Worked example: with totalSize 10240 and three full chunks read,
                            // download is 3072 and the value is 3072 / 10240 * 100 = 30. The
                            // division is done in double because totalSize is a double.
                            var progressValue = download / totalSize * 100;
                            progressValue = Math.Round(progressValue, 0);
                            if (progress == null)
                            {
                                // In a do-while, continue jumps to the size > 0 test, so without a
                                // progress bar the loop only copies bytes.
                                continue;
                            }
                            else if (progress.InvokeRequired)
                            {
                                // The bar belongs to the UI thread, so from the downloading thread
                                // both changes go through Invoke, which also waits until the UI
                                // thread has run them.
                                progress.Invoke(new Action(() =>
                                {
                                    progress.Visible = true;
                                }));
                                progress.Invoke(new Action(() =>
                                {
                                    // The rounded percentage is truncated and turned into an int
                                    // by way of its string form.
                                    progress.Value = int.Parse(Math.Truncate(progressValue).ToString());
                                }));
                            }
                            else
                            {
                                progress.Value = int.Parse(Math.Truncate(progressValue).ToString());
                            }
                        }
                        while (size > 0);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success and on rethrow alike, so the connection and the partly written
                // file are always closed.
                if (response != null) response.Close();
                if (stream != null) stream.Close();
                if (fileStream != null) fileStream.Close();
            }
            return true;
        }

        /// <summary>
        /// Opens a read stream to a fixed public web address and reports true if that succeeds. Any
        /// exception, such as a DNS failure, a proxy block or a timeout, gives false. The response
        /// body is never read.
        /// </summary>
        public static bool InternetAvailable()
        {
            try
            {
                using (var client = new WebClient())
                {
                    using (var stream = client.OpenRead("http://www.google.com/"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Anonymous MEGA login followed by a download of the file behind a public link to
        /// downloadPath. Any failure returns false, and the logout is then skipped. Its caller
        /// deletes an old target file before calling.
        /// </summary>
        private static bool megaDownload(string URL, string downloadPath)
        {

            try
            {
                // These ServicePointManager settings are process-wide. They force TLS 1.2 and
                // raise the per-host connection limit for every later request in the program, not
                // only for this client.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 9999;
                var client = new MegaApiClient();
                client.LoginAnonymous();
                var uri = new Uri(URL);
                var node = client.GetNodeFromLink(uri);
                client.DownloadFile(uri, Path.Combine(downloadPath));
                client.Logout();

                return true;
            }
            catch (Exception dl)
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches every listed file into the matching place below updateFolder. Each FileNamePath
        /// is split on the separator: all segments but the last become folders, created one level
        /// at a time, and the last is downloaded with HttpDownloader. Example: Data\img\a.png
        /// creates Updates\Data, then Updates\Data\img, then downloads a.png there. The first
        /// failure ends the batch with false, and files finished before it stay staged.
        /// </summary>
        private static bool downloadUPDFilesFB(List<UpdateFile> files)
        {
            try
            {
                foreach (UpdateFile file in files)
                {
                    var arrPath = file.FileNamePath.Split(Path.DirectorySeparatorChar);
                    var strFoldersAdded = new List<string>();
                    for (var i = 0; i < arrPath.Length; i++)
                    {
                        if (i == arrPath.Length - 1)
                        {
                            // all folders added execpt for the target file alone
                            var updateFilePath = Path.Combine(updateFolder, string.Join(Path.DirectorySeparatorChar.ToString(), strFoldersAdded.ToArray()), arrPath[i]);
                            // A server path that climbs out, such as ..\x.dll, resolves outside
                            // updateFolder and aborts the batch before anything is written for
                            // that file.
                            if (!IsInsideFolder(updateFolder, updateFilePath))
                            {
                                throw new Exception();
                            }

                            // After Start the loop below polls State until it reports Completed,
                            // and feeds the received byte count to the progress display on the
                            // way.
                            var httpDownload = new HttpDownloader(file.Link, updateFilePath);
                            httpDownload.Start();
                            var completed = false;
                            var paused_attempts = 0;

                            Int64 bytestoAdd = 0;
                            Int64 totalbytes = 0;
                            Thread T = null;
                            do
                            {
                                // Progress is reported on a separate thread, one at a time: a new
                                // report starts only after the last one has finished. The delta
                                // since the last report is computed here. For example, 4096 bytes
                                // received with 1024 already reported gives bytestoAdd 3072 and
                                // moves totalbytes to 4096.
                                if (T == null || !T.IsAlive)
                                {
                                    bytestoAdd = httpDownload.TotalBytesReceived - totalbytes;
                                    totalbytes += bytestoAdd;
                                    T = new Thread(() => progressUpdate(bytestoAdd));
                                    T.Start();
                                }
                                if (httpDownload.State == Status.Completed)
                                {
                                    completed = true;
                                }

                                // An errored or cancelled transfer fails the whole batch through
                                // the catch below.
                                if (httpDownload.State == Status.ErrorOccured || httpDownload.State == Status.Cancelled)
                                {
                                    throw new Exception();
                                }

                                // A state equal to the enum's default value resets the pause
                                // counter; other states leave it unchanged.
                                if (httpDownload.State == default(Status))
                                {
                                    paused_attempts = 0;
                                }

                                // A paused transfer is resumed and the loop waits 500 ms. After
                                // more than 100000 such attempts, about 100000 × 0.5 s ≈ 13.9
                                // hours of pausing, the batch fails.
                                if (httpDownload.State == Status.Paused)
                                {
                                    paused_attempts++;
                                    httpDownload.Resume();
                                    System.Threading.Thread.Sleep(500);
                                    if (paused_attempts > 100000)
                                    {
                                        throw new Exception();
                                    }
                                }
                            } while (!completed);
                            // Copies the server's modification time onto the staged file, so the
                            // staged copy carries the same date the server list reports for it.
                            File.SetLastWriteTime(updateFilePath, file.ModificationDate);
                        }
                        else
                        {
                            // Each folder level is checked against updateFolder and created if
                            // absent before the next segment is handled.
                            strFoldersAdded.Add(arrPath[i]);
                            var foldertoCreate = Path.Combine(updateFolder, string.Join(Path.DirectorySeparatorChar.ToString(), strFoldersAdded.ToArray()));
                            if (!IsInsideFolder(updateFolder, foldertoCreate))
                            {
                                throw new Exception();
                            }
                            if (!Directory.Exists(foldertoCreate))
                            {
                                Directory.CreateDirectory(foldertoCreate);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tells whether path resolves to somewhere below baseFolder. The base gets exactly one
        /// trailing separator, so base C:\Up accepts C:\Up\a.dll but rejects C:\Update\a.dll, which
        /// a bare prefix test would accept. Comparison ignores case to match Windows paths. A path
        /// equal to the base itself returns false because it lacks the trailing separator.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            var basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs on the short-lived thread started by downloadUPDFilesFB. It adds the delta to
        /// downloadedBytes, turns the total into a whole percentage, and pushes it to label1
        /// through Invoke when the form is open. Any exception, including division by zero when
        /// totalBytes is 0, is swallowed, so a progress glitch never stops the download.
        /// </summary>
        private static void progressUpdate(long bytestoAdd)
        {
            try
            {
                downloadedBytes = downloadedBytes + (bytestoAdd);
                // Long arithmetic, multiplied before dividing so small fractions are not lost:
                // 750000 bytes of 3000000 gives 750000 * 100 / 3000000 = 25%.
                string localprog = (downloadedBytes * 100 / totalBytes).ToString() + "%";
                myProgress.progText = "Downloading Updates " + localprog;
                ((UpdateUI)form)?.label1?.Invoke(new Action(() =>
                {
                    ((UpdateUI)form).label1.Text = myProgress.progText;
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Downloads the given zFile entries from the logged-in MEGA account into updateFolder,
        /// mirroring their paths. Each path is walked from productNode, matching each folder
        /// segment by name among the children of the previous node. MegaFileList must therefore
        /// have run first to set productNode and supply nodes. A missing segment leaves a null
        /// node, and the resulting exception becomes false; the logout is skipped in that case.
        /// </summary>
        private static bool megaDownloadNodes(IEnumerable<zFile> files, IEnumerable<INode> nodes)
        {
            try
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 9999;
                var client = new MegaApiClient();
                // Logs in with the account credentials from AppSet, the same account MegaFileList
                // read the nodes from.
                client.Login(AppSet.megaEmail, AppSet.megaPassword);
                foreach (zFile file in files)
                {
                    var arrPath = file.FileName.Split(Path.DirectorySeparatorChar);
                    var folderNode = productNode;
                    var strFoldersAdded = new List<string>();
                    for (var i = 0; i < arrPath.Length; i++)
                    {
                        if (i == arrPath.Length - 1)
                        {
                            // all folders added execpt for the target file alone
                            var node = nodes.FirstOrDefault(x => x.ParentId == folderNode.Id && x.Name == arrPath[i]);
                            // The target is the folders collected so far, joined under
                            // updateFolder, plus the file name. It is checked to stay inside
                            // updateFolder before the download.
                            var targetPath = Path.Combine(updateFolder, string.Join(Path.DirectorySeparatorChar.ToString(), strFoldersAdded.ToArray()), arrPath[i]);
                            if (!IsInsideFolder(updateFolder, targetPath))
                            {
                                throw new Exception();
                            }
                            // The shared cancellation token is passed, so cancelling it stops this
                            // transfer with an exception.
                            client.DownloadFile(node, targetPath, cancellation.Token);
                        }
                        else
                        {
                            strFoldersAdded.Add(arrPath[i]);
                            // Descends one level: the next segment is looked up among the children
                            // of the current folder node.
                            folderNode = nodes.FirstOrDefault(x => x.ParentId == folderNode.Id && x.Name == arrPath[i]);
                            var foldertoCreate = Path.Combine(updateFolder, string.Join(Path.DirectorySeparatorChar.ToString(), strFoldersAdded.ToArray()));
                            if (!IsInsideFolder(updateFolder, foldertoCreate))
                            {
                                throw new Exception();
                            }
                            Directory.CreateDirectory(foldertoCreate);
                        }
                    }
                }

                client.Logout();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Anonymous download of an already resolved node to downloadPath; a null node or any
        /// transfer error returns false. Path.Combine with a single argument returns it unchanged.
        /// </summary>
        private static bool megaDownloadNNode(INode node, string downloadPath)
        {

            try
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 9999;
                var client = new MegaApiClient();
                client.LoginAnonymous();
                client.DownloadFile(node, Path.Combine(downloadPath));
                client.Logout();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Lists the nodes behind a public folder link, takes the single root node, and returns its
        /// direct child named fileName. Returns null if no such child exists, if the listing fails,
        /// or if Single finds zero or several roots.
        /// </summary>
        private static INode getMegaFileLink(string folderLink, string fileName)
        {
            try
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 9999;
                var client = new MegaApiClient();
                client.LoginAnonymous();
                var nodes = client.GetNodesFromLink(new Uri(folderLink));

                // Get the root node
                var rootNode = nodes.Single(n => n.Type == NodeType.Root);

                var node = nodes.FirstOrDefault(x => x.ParentId == rootNode.Id && x.Name == fileName);
                client.Logout();
                return node;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Update run that uses a version file in a public MEGA folder. version.txt is fetched
        /// fresh each time: its first line is the remote version and its second a MEGA link to the
        /// update zip. A newer remote version downloads the zip, logs the update, writes the
        /// complete marker, and offers an elevated restart with run2, which makes checkDownloaded
        /// run its install step.
        /// </summary>
        internal static void updateAvailableMega()
        {
            // A staged update short-circuits the run. With no form nothing happens; otherwise the
            // user can restart elevated now, or the label is cleared.
            if (File.Exists(Path.Combine(updateFolder, "complete")))
            {
                if (form == null)
                {
                    return;
                }
                else if (MessageBox.Show("Updates already downloaded. Restart the application to effect the updates. Restart Now?", "Updates", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                {
                    Restart(true);
                    return;
                }
                else if (((UpdateUI)form).label1.InvokeRequired)
                {
                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = "";
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Refresh();
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Invalidate();
                    }));
                }
                return;
            }
            // Marks the run active. The checks of initialized after each step are the stop points
            // described at myProgress.
            myProgress.initialized = true;
            myProgress.progText = "Checking Internet Connection";
            // Labels are written only when InvokeRequired is true, that is when this runs off the
            // UI thread. When called on the UI thread, the status text is not shown.
            if (form != null && ((UpdateUI)form).label1.InvokeRequired)
            {
                ((UpdateUI)form).label1.Invoke(new Action(() =>
                {
                    ((UpdateUI)form).label1.Text = myProgress.progText;
                }));
                form.Invoke(new Action(() =>
                {
                    form.Refresh();
                }));
                form.Invoke(new Action(() =>
                {
                    form.Invalidate();
                }));
            }
            if (!myProgress.initialized)
            {
                myProgress = new zProgress();
                return;
            }
            if (!InternetAvailable())
            {
                if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                {
                    MessageBox.Show("No Internet connection available. Please, check your Internet settings", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = "";
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Refresh();
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Invalidate();
                    }));
                }
                return;
            }
            if (!myProgress.initialized)
            {
                myProgress = new zProgress();
                return;
            }
            UpdateCounter licenseVerification = new UpdateCounter();
            if (getLicenseStatus != null)
            {
                licenseVerification = getLicenseStatus(null, EventArgs.Empty);
            }
            licenseVerification.ProductName = AppSet.AppName;
            licenseVerification.LicenseID = getHardDDorMAC();
            LogUser();
            myProgress.progText = "Checking Updates";
            if (form != null && ((UpdateUI)form).label1.InvokeRequired)
            {
                ((UpdateUI)form).label1.Invoke(new Action(() =>
                {
                    ((UpdateUI)form).label1.Text = myProgress.progText;
                }));
                form.Invoke(new Action(() =>
                {
                    form.Refresh();
                }));
                form.Invoke(new Action(() =>
                {
                    form.Invalidate();
                }));
            }
            if (!myProgress.initialized)
            {
                myProgress = new zProgress();
                return;
            }
            // The old version.txt is removed first, so the file read below is always the one just
            // downloaded.
            if (File.Exists(Path.Combine(updateFolder, "version.txt")))
            {
                File.Delete(Path.Combine(updateFolder, "version.txt"));
            }
            // A null result, when the folder or file can't be found, makes megaDownloadNNode below
            // return false and leads to the error branch.
            var downloadLink = getMegaFileLink(AppSet.megaFolderLink, "version.txt");
            if (!myProgress.initialized)
            {
                myProgress = new zProgress();
                return;
            }
            if (!megaDownloadNNode(downloadLink, Path.Combine(updateFolder, "version.txt")))
            {
                if (!myProgress.initialized)
                {
                    myProgress = new zProgress();
                    return;
                }
                if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                {
                    MessageBox.Show("An error occurred. Please, try again later or download the latest update from the download web page", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    myProgress.progText = "";
                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = myProgress.progText;
                    }));
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).loading1.Visible = false;
                    }));
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).LiveUpdateBtn.Enabled = true;
                    }));
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).StopBtn.Visible = false;
                    }));
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).loading1.TickStart = false;
                    }));
                }
                myProgress = new zProgress();
                return;
            }
            int updateCompare = -1;
            try
            {
                var verFile = File.ReadAllLines(Path.Combine(updateFolder, "version.txt"));
                // Version needs two to four numeric parts. A malformed first line throws and ends
                // in the catch below with the error message.
                Version remoteVer = new Version(verFile[0]);
                Version localVer = AppSet.AppVersion;
                if (remoteVer > localVer)
                {
                    updateCompare = 1;
                }
                if (remoteVer == localVer)
                {
                    updateCompare = 0;
                }
                if (!myProgress.initialized)
                {
                    myProgress = new zProgress();
                    return;
                }
                switch (updateCompare)
                {
                    case 0:
                        {
                            if (form == null)
                            {
                                return;
                            }
                            MessageBox.Show("Voila! You have the lastest updates installed", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            if (((UpdateUI)form).label1.InvokeRequired)
                            {
                                ((UpdateUI)form).label1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).label1.Text = "";
                                }));
                                form.Invoke(new Action(() =>
                                {
                                    form.Refresh();
                                }));
                                form.Invoke(new Action(() =>
                                {
                                    form.Invalidate();
                                }));
                            }
                            return;
                        }
                    case -1:
                        {
                            if (form == null)
                            {
                                return;
                            }
                            // -1 means the installed version is newer than the one on the server.
                            MessageBox.Show("Voila! You have recent updates.", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            if (((UpdateUI)form).label1.InvokeRequired)
                            {
                                ((UpdateUI)form).label1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).label1.Text = "";
                                }));
                                form.Invoke(new Action(() =>
                                {
                                    form.Refresh();
                                }));
                                form.Invoke(new Action(() =>
                                {
                                    form.Invalidate();
                                }));
                            }
                            return;
                        }
                    default:
                        {
                            if (!myProgress.initialized)
                            {
                                myProgress = new zProgress();
                                return;
                            }
                            myProgress.progText = "Downloading Updates";
                            myProgress.downloading = true;
                            if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                            {
                                ((UpdateUI)form).label1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).label1.Text = myProgress.progText;
                                }));
                                form.Invoke(new Action(() =>
                                {
                                    form.Refresh();
                                }));
                                form.Invoke(new Action(() =>
                                {
                                    form.Invalidate();
                                }));
                            }
                            if (!myProgress.initialized)
                            {
                                myProgress = new zProgress();
                                return;
                            }
                            // A zip left from an earlier attempt is deleted, so the download
                            // writes a new file.
                            if (File.Exists(Path.Combine(updateFolder, AppSet.updateZipFileName)))
                            {
                                File.Delete(Path.Combine(updateFolder, AppSet.updateZipFileName));
                            }
                            bool complete = false;

                            // The loading indicator is shown only off the UI thread, and it is
                            // stopped again right after the download whatever the result.
                            if (form != null && ((UpdateUI)form).loading1.InvokeRequired)
                            {
                                ((UpdateUI)form).loading1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).loading1.Visible = true;
                                }));
                                ((UpdateUI)form).loading1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).loading1.TickStart = true;
                                }));
                            }

                            if (!myProgress.initialized)
                            {
                                myProgress = new zProgress();
                                return;
                            }
                            // The second line of version.txt is the MEGA link. A file with only
                            // one line throws here and lands in the catch.
                            complete = megaDownload(verFile[1], Path.Combine(updateFolder, AppSet.updateZipFileName));
                            if (form != null && ((UpdateUI)form).loading1.InvokeRequired)
                            {
                                ((UpdateUI)form).loading1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).loading1.Visible = false;
                                }));
                                ((UpdateUI)form).loading1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).loading1.TickStart = false;
                                }));
                            }
                            if (!myProgress.initialized)
                            {
                                myProgress = new zProgress();
                                return;
                            }
                            // A failed zip download ends the run quietly, without a message.
                            if (!complete)
                            {
                                myProgress = new zProgress();
                                return;
                            }
                            // The update record starts from the host's license data, if any, and
                            // gets the version change, product name and machine ID added before
                            // LogUpdate posts it. The post's result is not checked.
                            UpdateCounter logUpdate = new UpdateCounter();
                            if (getLicenseStatus != null)
                            {
                                logUpdate = getLicenseStatus(null, EventArgs.Empty);
                            }
                            logUpdate.PreviousVersion = localVer.ToString();
                            logUpdate.NewVersion = remoteVer.ToString();
                            logUpdate.ProductName = AppSet.AppName;
                            logUpdate.LicenseID = getHardDDorMAC();
                            LogUpdate(logUpdate);

                            // The marker is written empty, which checkDownloaded reads as count 0.
                            // From here the update survives even if the user declines the restart,
                            // because the next start handles the marker.
                            File.WriteAllText(Path.Combine(updateFolder, "complete"), "");
                            if (form != null)
                            {
                                if (MessageBox.Show("The application needs to restart to install the updates. Do you want to continue?", "Updates", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                                {
                                    return;
                                }
                                // The run2 argument gives the relaunched process an argument, so
                                // checkDownloaded installs without using its retry counter.
                                // Application.Exit is called before Process.Start. If elevation is
                                // declined, Process.Start throws and the catch below reports an
                                // error.
                                var startInfo = new ProcessStartInfo(Assembly.GetEntryAssembly().Location, "run2");
                                startInfo.UseShellExecute = true;
                                startInfo.Verb = "runas";
                                Application.Exit();
                                Process.Start(startInfo);
                                Environment.Exit(0);
                            }

                            if (!myProgress.initialized)
                            {
                                myProgress = new zProgress();
                                return;
                            }
                            if (form != null && ((UpdateUI)form).loading1.InvokeRequired)
                            {
                                ((UpdateUI)form).loading1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).loading1.Visible = false;
                                }));
                                ((UpdateUI)form).loading1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).LiveUpdateBtn.Enabled = true;
                                }));
                                ((UpdateUI)form).loading1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).StopBtn.Visible = false;
                                }));
                                ((UpdateUI)form).loading1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).loading1.TickStart = false;
                                }));
                            }

                            break;
                        }
                }
            }
            catch (Exception)
            {
                if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                {
                    MessageBox.Show("An error occurred. Please, try again later or download the latest update from the download web page", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = "";
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Refresh();
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Invalidate();
                    }));
                }
            }
            // Every path that reaches the end, including the catch, resets the shared progress so
            // the next run starts clean.
            myProgress = new zProgress();
        }

        /// <summary>
        /// Lists every file below sDir recursively as UpdateFile entries with size and last write
        /// time. FileNamePath removes parentDir plus a separator, so with parentDir C:\App the file
        /// C:\App\bin\a.dll becomes bin\a.dll. Replace removes every occurrence of that text, not
        /// only the leading one. An error, such as an unreadable folder, is written to the console
        /// and the list built so far is returned.
        /// </summary>
        public static List<UpdateFile> GetAllFilez(string parentDir, string sDir)
        {

            var lstFiles = new List<UpdateFile>();
            try
            {

                var files = Directory.GetFiles(sDir);
                foreach (var file in files)
                {
                    lstFiles.Add(new UpdateFile
                    {
                        FileNamePath = file.Replace(parentDir + Path.DirectorySeparatorChar, ""),
                        ModificationDate = new FileInfo(file).LastWriteTime,
                        Size = new FileInfo(file).Length
                    });
                }

                string[] subDirs = Directory.GetDirectories(sDir);
                foreach (var subDir in subDirs)
                {
                    lstFiles.AddRange(GetAllFilez(parentDir, subDir));
                }
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return lstFiles;


        }

        /// <summary>
        /// Same recursive walk as GetAllFilez, but it produces zFile entries and always strips
        /// AppDirectory. Names are therefore relative only for files below AppDirectory; files
        /// elsewhere keep their full paths.
        /// </summary>
        public static List<zFile> GetAllFiles(string sDir)
        {

            var lstFiles = new List<zFile>();
            try
            {

                var files = Directory.GetFiles(sDir);
                foreach (var file in files)
                {
                    lstFiles.Add(new zFile
                    {
                        Size = new FileInfo(file).Length,
                        FileName = file.Replace(AppDirectory + Path.DirectorySeparatorChar, ""),
                        ModifiedDate = File.GetLastWriteTime(file)
                    });
                }

                string[] subDirs = Directory.GetDirectories(sDir);
                foreach (var subDir in subDirs)
                {
                    lstFiles.AddRange(GetAllFiles(subDir));
                }
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return lstFiles;


        }

        /// <summary>
        /// Flattens the MEGA node tree below parentFolderID into zFile entries named by paths
        /// relative to the first folder. The prefix is empty when FolderName equals the current
        /// folder's name, which holds for the first call made with productNode.Name. Trace: product
        /// folder files get bare names; its subfolder bin is visited with FolderName empty and
        /// yields bin\a.dll; a folder x inside bin gets FolderName bin and yields bin\x\b.dll.
        /// </summary>
        public static List<zFile> GetAllFilesfromNode(IEnumerable<INode> nodes, string parentFolderID, string FolderName)
        {
            var lstFiles = new List<zFile>();
            try
            {
                var files = nodes.Where(x => x.ParentId == parentFolderID && x.Type == NodeType.File);
                var createdFolderName = nodes.FirstOrDefault(x => x.Id == parentFolderID).Name;
                createdFolderName = FolderName != createdFolderName ?
                    string.IsNullOrEmpty(FolderName) ?
                        createdFolderName + "\\" :
                        FolderName + "\\" + createdFolderName + "\\" :
                    string.Empty;
                foreach (var file in files)
                {
                    // A node without a modification date makes .Value throw. A parent id with no
                    // matching node fails on .Name. Either one ends the walk in the catch, with
                    // the entries collected so far.
                    lstFiles.Add(new zFile
                    {
                        FileName = createdFolderName + file.Name,
                        ModifiedDate = file.ModificationDate.Value,
                        Size = file.Size
                    });
                }

                var subfolders = nodes.Where(x => x.ParentId == parentFolderID && x.Type == NodeType.Directory);
                createdFolderName = nodes.FirstOrDefault(x => x.Id == parentFolderID).Name;
                createdFolderName = FolderName != createdFolderName ?
                    string.IsNullOrEmpty(FolderName) ?
                        createdFolderName :
                        FolderName + "\\" + createdFolderName :
                    string.Empty;
                foreach (var subfolder in subfolders)
                {
                    lstFiles.AddRange(GetAllFilesfromNode(nodes, subfolder.Id, createdFolderName));
                }
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return lstFiles;
        }

        /// <summary>
        /// Product folder node found by the latest successful MegaFileList call; megaDownloadNodes
        /// starts its path walks from it.
        /// </summary>
        private static INode productNode;
        /// <summary>
        /// Logs in to the MEGA account, reads the whole node tree, and sets productNode to the
        /// folder named after AppSet.ProductID, or null if there is none. Returns all nodes, or
        /// null on failure. A failure before the lookup leaves productNode as it was.
        /// </summary>
        private static IEnumerable<INode> MegaFileList()
        {
            try
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 9999;
                var client = new MegaApiClient();
                client.Login(AppSet.megaEmail, AppSet.megaPassword);
                var nodes = client.GetNodes();
                var root = nodes.FirstOrDefault(x => x.Name == MEGA_UPDATEFOLDER);
                productNode = nodes?.FirstOrDefault(n => n.Type == NodeType.Directory && n.Name == AppSet.ProductID);
                client.Logout();
                return nodes;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Update run that compares files instead of versions. It lists the installed program
        /// files, the product folder on the MEGA account, and what is already staged. Server files
        /// that zFileComparer can't match in either local list are downloaded into updateFolder.
        /// Then the update is logged, the complete marker is written, and an elevated restart is
        /// offered.
        /// </summary>
        internal static void updateFromMegaNodes()
        {
            if (File.Exists(Path.Combine(updateFolder, "complete")))
            {
                if (form != null)
                {
                    if (MessageBox.Show("Updates already downloaded. Restart the application to effect the updates. Restart Now?", "Updates", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                    {
                        Restart(true);
                        return;
                    }
                    else if (((UpdateUI)form).label1.InvokeRequired)
                    {
                        ((UpdateUI)form).label1.Invoke(new Action(() =>
                        {
                            ((UpdateUI)form).label1.Text = "";
                        }));
                        form.Invoke(new Action(() =>
                        {
                            form.Refresh();
                        }));
                        form.Invoke(new Action(() =>
                        {
                            form.Invalidate();
                        }));
                    }
                }
                return;
            }
            myProgress.initialized = true;
            myProgress.progText = "Checking Internet Connection";
            if (form != null && ((UpdateUI)form).label1.InvokeRequired)
            {
                ((UpdateUI)form).label1.Invoke(new Action(() =>
                {
                    ((UpdateUI)form).label1.Text = myProgress.progText;
                }));
                form.Invoke(new Action(() =>
                {
                    form.Refresh();
                }));
                form.Invoke(new Action(() =>
                {
                    form.Invalidate();
                }));
            }
            if (!myProgress.initialized)
            {
                myProgress = new zProgress();
                return;
            }
            if (!InternetAvailable())
            {
                if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                {
                    MessageBox.Show("No Internet connection available. Please, check your Internet settings", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = "";
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Refresh();
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Invalidate();
                    }));
                }
                return;
            }
            if (!myProgress.initialized)
            {
                myProgress = new zProgress();
                return;
            }
            UpdateCounter licenseVerification = new UpdateCounter();
            if (getLicenseStatus != null)
            {
                licenseVerification = getLicenseStatus(null, EventArgs.Empty);
            }
            licenseVerification.ProductName = AppSet.AppName;
            licenseVerification.LicenseID = getHardDDorMAC();
            LogUser();
            myProgress.progText = "Checking Updates";
            if (form != null && ((UpdateUI)form).label1.InvokeRequired)
            {
                ((UpdateUI)form).label1.Invoke(new Action(() =>
                {
                    ((UpdateUI)form).label1.Text = myProgress.progText;
                }));
                form.Invoke(new Action(() =>
                {
                    form.Refresh();
                }));
                form.Invoke(new Action(() =>
                {
                    form.Invalidate();
                }));
            }
            if (!myProgress.initialized)
            {
                myProgress = new zProgress();
                return;
            }
            // GetAllFiles gives the installed files relative to AppDirectory. MegaFileList then
            // sets productNode, which the null check below relies on.
            List<zFile> getFiles = GetAllFiles(AppDirectory);
            var nodes = MegaFileList();
            if (!myProgress.initialized)
            {
                myProgress = new zProgress();
                return;
            }
            // A missing product folder on the account, or a listing that failed before finding it,
            // shows the error and resets the form's controls.
            if (productNode == null)
            {
                if (!myProgress.initialized)
                {
                    myProgress = new zProgress();
                    return;
                }
                if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                {
                    MessageBox.Show("An error occurred. Please, try again later or download the latest update from the download web page", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    myProgress.progText = "";
                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = myProgress.progText;
                    }));
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).loading1.Visible = false;
                    }));
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).LiveUpdateBtn.Enabled = true;
                    }));
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).StopBtn.Visible = false;
                    }));
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).loading1.TickStart = false;
                    }));
                }
                myProgress = new zProgress();
                return;
            }
            var serverZfileTemp = GetAllFilesfromNode(nodes, productNode.Id, productNode.Name);

            // Except yields the server entries that have no match under zFileComparer. It is a set
            // operation, so duplicates collapse. The second Except also drops files already staged
            // by an earlier partial run. Both are deferred, so each Count or enumeration below
            // runs the comparisons again.
            var serverZfile = serverZfileTemp.Except(getFiles, new zFileComparer());
            var localUpdatedFiles = GetAllFiles(updateFolder);

            serverZfile = serverZfile.Except(localUpdatedFiles, new zFileComparer());

            try
            {
                Version myVer = AppSet.AppVersion;


                if (!myProgress.initialized)
                {
                    myProgress = new zProgress();
                    return;
                }
                // Nothing left to fetch means the install is current.
                if (serverZfile.Count() == 0)
                {
                    MessageBox.Show("Voila! You have the lastest updates installed", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    if (((UpdateUI)form).label1.InvokeRequired)
                    {
                        ((UpdateUI)form).label1.Invoke(new Action(() =>
                        {
                            ((UpdateUI)form).label1.Text = "";
                        }));
                        form.Invoke(new Action(() =>
                        {
                            form.Refresh();
                        }));
                        form.Invoke(new Action(() =>
                        {
                            form.Invalidate();
                        }));
                    }
                    return;
                }
                if (!myProgress.initialized)
                {
                    myProgress = new zProgress();
                    return;
                }
                myProgress.progText = "Downloading Updates";
                myProgress.downloading = true;
                if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                {
                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = myProgress.progText;
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Refresh();
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Invalidate();
                    }));
                }
                if (!myProgress.initialized)
                {
                    myProgress = new zProgress();
                    return;
                }

                bool complete = false;

                if (form != null && ((UpdateUI)form).loading1.InvokeRequired)
                {
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).loading1.Visible = true;
                    }));
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).loading1.TickStart = true;
                    }));
                }

                if (!myProgress.initialized)
                {
                    myProgress = new zProgress();
                    return;
                }
                
                // serverZfile is handed over still deferred; megaDownloadNodes enumerates it,
                // which runs both Except steps once more.
                complete = megaDownloadNodes(serverZfile, nodes);
                if (form != null && ((UpdateUI)form).loading1.InvokeRequired)
                {
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).loading1.Visible = false;
                    }));
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).loading1.TickStart = false;
                    }));
                }
                if (!myProgress.initialized)
                {
                    myProgress = new zProgress();
                    return;
                }
                if (!complete)
                {
                    myProgress = new zProgress();
                    return;
                }
                UpdateCounter logUpdate = new UpdateCounter();
                if (getLicenseStatus != null)
                {
                    logUpdate = getLicenseStatus(null, EventArgs.Empty);
                }
                logUpdate.PreviousVersion = myVer.ToString();
                string newProgram = Path.Combine(updateFolder, Path.GetFileName(Assembly.GetEntryAssembly().Location));
                // The new version comes from the staged copy of the entry program when it was
                // among the downloads; otherwise the current version is logged for both.
                logUpdate.NewVersion = File.Exists(newProgram) ? FileVersionInfo.GetVersionInfo(newProgram).FileVersion : myVer.ToString();
                logUpdate.ProductName = AppSet.AppName;
                logUpdate.LicenseID = getHardDDorMAC();
                LogUpdate(logUpdate);

                File.WriteAllText(Path.Combine(updateFolder, "complete"), "");
                if (form != null)
                {
                    if (MessageBox.Show("The application needs to restart to install the updates. Do you want to continue?", "Updates", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        return;
                    }
                    var startInfo = new ProcessStartInfo(Assembly.GetEntryAssembly().Location, "run2");
                    startInfo.UseShellExecute = true;
                    startInfo.Verb = "runas";
                    Application.Exit();
                    Process.Start(startInfo);
                    Environment.Exit(0);
                }

                if (!myProgress.initialized)
                {
                    myProgress = new zProgress();
                    return;
                }
                if (form != null && ((UpdateUI)form).loading1.InvokeRequired)
                {
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).loading1.Visible = false;
                    }));
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).LiveUpdateBtn.Enabled = true;
                    }));
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).StopBtn.Visible = false;
                    }));
                    ((UpdateUI)form).loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).loading1.TickStart = false;
                    }));
                }
            }
            catch (Exception)
            {
                if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                {
                    MessageBox.Show("An error occurred. Please, try again later or download the latest update from the download web page", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = "";
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Refresh();
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Invalidate();
                    }));
                }
            }
            myProgress = new zProgress();
        }

        /// <summary>
        /// Update run used by the background timer, driven by the web API. It stops early when the
        /// server reports the product as not updatable. Otherwise it reads the server's file list
        /// and compares the entry program's FileVersion with AppSet.AppVersion. On a newer version
        /// it downloads every file that differs from the installed program and isn't already
        /// staged. After a second updatability check it logs the update, writes the complete
        /// marker, and with a form open offers an elevated restart.
        /// </summary>
        internal static void updateFromFB()
        {
            try
            {
                if (File.Exists(Path.Combine(updateFolder, "complete")))
                {
                    if (form != null && MessageBox.Show("Updates already downloaded. Restart the application to effect the updates. Restart Now?",
                        "Updates", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                    {
                        Restart(true);
                        return;
                    }
                    else
                    {
                        ((UpdateUI)form).label1?.Invoke(new Action(() =>
                        {
                            ((UpdateUI)form).label1.Text = "";
                        }));
                        form?.Invoke(new Action(() =>
                        {
                            form?.Refresh();
                        }));
                        form?.Invoke(new Action(() =>
                        {
                            form?.Invalidate();
                        }));
                    }
                    return;
                }
                // Marks the run active; backgroundWorker1_DoWork skips its run while this flag is
                // set.
                myProgress.initialized = true;
                myProgress.progText = "Checking Internet Connection";
                if (form != null)
                {
                    ((UpdateUI)form).label1?.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = myProgress.progText;
                    }));
                }
                form?.Invoke(new Action(() =>
                {
                    form?.Refresh();
                }));
                form?.Invoke(new Action(() =>
                {
                    form?.Invalidate();
                }));
                if (!myProgress.initialized)
                {
                    myProgress = new zProgress();
                    return;
                }
                if (!InternetAvailable())
                {
                    if (form != null)
                    {
                        MessageBox.Show("No Internet connection available. Please, check your Internet settings",
                        "Updates", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    if (form != null)
                    {
                        ((UpdateUI)form).label1.Invoke(new Action(() =>
                        {
                            ((UpdateUI)form).label1.Text = "";
                        }));
                    }
                    form?.Invoke(new Action(() =>
                    {
                        form?.Refresh();
                    }));
                    form?.Invoke(new Action(() =>
                    {
                        form?.Invalidate();
                    }));
                    return;
                }
                if (!myProgress.initialized)
                {
                    myProgress = new zProgress();
                    return;
                }
                UpdateCounter licenseVerification = new UpdateCounter();
                if (getLicenseStatus != null)
                {
                    licenseVerification = getLicenseStatus(null, EventArgs.Empty);
                }
                licenseVerification.ProductName = AppSet.AppName;
                licenseVerification.LicenseID = getHardDDorMAC();
                myProgress.progText = "Checking Updates";
                if (form != null)
                {
                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = myProgress.progText;
                    }));
                }
                form?.Invoke(new Action(() =>
                {
                    form?.Refresh();
                }));
                form?.Invoke(new Action(() =>
                {
                    form?.Invalidate();
                }));
                if (!myProgress.initialized)
                {
                    myProgress = new zProgress();
                    return;
                }
                // IsNotUpdatable also returns true on any request error, so an unreachable API
                // stops the run here with the could-not-be-processed message.
                if (IsNotUpdatable())
                {
                    if (!myProgress.initialized)
                    {
                        myProgress = new zProgress();
                        return;
                    }
                    if (form != null)
                    {
                        MessageBox.Show("Updates could not be processed. Please, try again later", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    myProgress.progText = "";
                    if (form != null)
                    {
                        ((UpdateUI)form).label1.Invoke(new Action(() =>
                        {
                            ((UpdateUI)form).label1.Text = myProgress.progText;
                        }));
                    }
                    ((UpdateUI)form)?.loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).loading1.Visible = false;
                    }));
                    ((UpdateUI)form)?.loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).LiveUpdateBtn.Enabled = true;
                    }));
                    ((UpdateUI)form)?.loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).StopBtn.Visible = false;
                    }));
                    ((UpdateUI)form)?.loading1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).loading1.TickStart = false;
                    }));
                    myProgress = new zProgress();
                    return;
                }

                int updateCompare = -1;
                // An empty list, which UpdateFiles also returns on any error, is treated as
                // already up to date.
                List<UpdateFile> ServerUpdateFiles = UpdateFiles();
                if (ServerUpdateFiles.Count() == 0)
                {
                    if (form != null)
                    {
                        MessageBox.Show("Voila! You have the lastest updates installed", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    if (form != null)
                    {
                        ((UpdateUI)form).label1.Invoke(new Action(() =>
                        {
                            ((UpdateUI)form).label1.Text = "";
                        }));
                    }
                    form?.Invoke(new Action(() =>
                    {
                        form?.Refresh();
                    }));
                    form?.Invoke(new Action(() =>
                    {
                        form?.Invalidate();
                    }));
                    return;
                }
                string proName = Path.GetFileName(Assembly.GetEntryAssembly().Location);
                // The entry for the program itself must sit at the top level, with FileNamePath
                // equal to the running executable's file name. Without it the run throws and shows
                // the generic error.
                var remoteProgramFileInfo = ServerUpdateFiles.FirstOrDefault(x => x.FileNamePath == proName);
                if (remoteProgramFileInfo == null)
                {
                    throw new Exception();
                }
                // FileVersion must parse as a Version with two to four numeric parts, or the catch
                // below takes over.
                Version remoteVer = new Version(remoteProgramFileInfo.FileVersion);
                Version localVer = AppSet.AppVersion;
                if (remoteVer > localVer)
                {
                    updateCompare = 1;
                }
                if (remoteVer == localVer)
                {
                    updateCompare = 0;
                }
                if (!myProgress.initialized)
                {
                    myProgress = new zProgress();
                    return;
                }
                switch (updateCompare)
                {
                    case 0:
                        {
                            if (form != null)
                            {
                                MessageBox.Show("Voila! You have the lastest updates installed", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            myProgress.progText = "";
                            if (form != null)
                            {
                                ((UpdateUI)form).label1?.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).label1.Text = "";
                                }));
                            }
                            form?.Invoke(new Action(() =>
                            {
                                form?.Refresh();
                            }));
                            form?.Invoke(new Action(() =>
                            {
                                form?.Invalidate();
                            }));
                            return;
                        }
                    case -1:
                        {
                            if (form != null)
                            {
                                MessageBox.Show("Voila! You have recent updates.", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            myProgress.progText = "";
                            if (form != null)
                            {
                                ((UpdateUI)form).label1?.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).label1.Text = "";
                                }));
                            }
                            form?.Invoke(new Action(() =>
                            {
                                form.Refresh();
                            }));
                            form?.Invoke(new Action(() =>
                            {
                                form.Invalidate();
                            }));
                            return;
                        }
                    default:
                        {
                            // Installed files are listed with paths relative to AppDirectory, for
                            // comparison with the server list under UpdateFileComparer.
                            List<UpdateFile> getFiles = GetAllFilez(AppDirectory, AppDirectory);
                            if (!myProgress.initialized)
                            {
                                myProgress = new zProgress();
                                return;
                            }
                            var serverZfile = ServerUpdateFiles.Except(getFiles, new UpdateFileComparer());


                            // totalBytes covers every server file that differs from the installed
                            // program, staged or not, so the percentage spans the whole update.
                            totalBytes = serverZfile.Sum(x => x.Size);
                            if (!myProgress.initialized)
                            {
                                myProgress = new zProgress();
                                return;
                            }
                            if (serverZfile.Count() == 0)
                            {
                                if (form != null)
                                {
                                    MessageBox.Show("Voila! You have the lastest updates installed", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                                if (form != null)
                                {
                                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                                    {
                                        ((UpdateUI)form).label1.Text = "";
                                    }));
                                }
                                form?.Invoke(new Action(() =>
                                {
                                    form?.Refresh();
                                }));
                                form?.Invoke(new Action(() =>
                                {
                                    form?.Invalidate();
                                }));
                                return;
                            }
                            // Staged files are listed relative to updateFolder, so files finished
                            // in an interrupted earlier run are not fetched again.
                            List<UpdateFile> localUpdatedFiles = GetAllFilez(updateFolder, updateFolder);
                            serverZfile = serverZfile.Except(localUpdatedFiles, new UpdateFileComparer());
                            // downloadedBytes starts at the size already staged. Example: three
                            // changed files of 1, 2 and 1 MB give totalBytes 4 MB. If the 2 MB
                            // file is already staged, the remaining sum is 2 MB, so
                            // downloadedBytes starts at 2 MB and the label begins at 50%.
                            downloadedBytes = totalBytes - serverZfile.Sum(x => x.Size);
                            if (!myProgress.initialized)
                            {
                                myProgress = new zProgress();
                                return;
                            }
                            myProgress.progText = "Downloading Updates";
                            myProgress.downloading = true;
                            if (form != null)
                            {
                                ((UpdateUI)form).label1?.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).label1.Text = myProgress.progText;
                                }));
                            }
                            form?.Invoke(new Action(() =>
                            {
                                form?.Refresh();
                            }));
                            form?.Invoke(new Action(() =>
                            {
                                form?.Invalidate();
                            }));
                            if (!myProgress.initialized)
                            {
                                myProgress = new zProgress();
                                return;
                            }

                            bool downloaded = false;
                            // The loading indicator starts before the transfer and is stopped
                            // after it regardless of the result.
                            if (form != null)
                            {
                                ((UpdateUI)form)?.loading1?.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).loading1.Visible = true;
                                }));
                                ((UpdateUI)form)?.loading1?.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).loading1.TickStart = true;
                                }));
                            }

                            if (!myProgress.initialized)
                            {
                                myProgress = new zProgress();
                                return;
                            }
                            // When every changed file is already staged, nothing is fetched and
                            // the result counts as downloaded.
                            downloaded = serverZfile.Count() != 0 ? downloadUPDFilesFB(serverZfile.ToList()) : true;
                            ((UpdateUI)form)?.loading1.Invoke(new Action(() =>
                            {
                                ((UpdateUI)form).loading1.Visible = false;
                            }));
                            ((UpdateUI)form)?.loading1.Invoke(new Action(() =>
                            {
                                ((UpdateUI)form).loading1.TickStart = false;
                            }));
                            if (!myProgress.initialized)
                            {
                                myProgress = new zProgress();
                                return;
                            }
                            // Updatability is checked again after the download. If the server now
                            // refuses, or the download failed, no marker is written and the staged
                            // files wait for a later run.
                            if (!downloaded || IsNotUpdatable())
                            {
                                if (!myProgress.initialized)
                                {
                                    myProgress = new zProgress();
                                    return;
                                }
                                if (form != null)
                                {
                                    MessageBox.Show("Oops! The updates could not be completed. Please, try again later.", "Updates",
                                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                                myProgress.progText = "";
                                if (form != null)
                                {
                                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                                    {
                                        ((UpdateUI)form).label1.Text = myProgress.progText;
                                    }));
                                }
                                ((UpdateUI)form)?.loading1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).loading1.Visible = false;
                                }));
                                ((UpdateUI)form)?.loading1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).LiveUpdateBtn.Enabled = true;
                                }));
                                ((UpdateUI)form)?.loading1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).StopBtn.Visible = false;
                                }));
                                myProgress = new zProgress();
                                return;
                            }

                            if (!downloaded)
                            {
                                return;
                            }
                            UpdateCounter logUpdate = new UpdateCounter();
                            if (getLicenseStatus != null)
                            {
                                logUpdate = getLicenseStatus(null, EventArgs.Empty);
                            }
                            logUpdate.PreviousVersion = localVer.ToString();
                            // The logged new version is the program entry's FileVersion from the
                            // server list.
                            logUpdate.NewVersion = remoteProgramFileInfo.FileVersion;
                            logUpdate.ProductName = AppSet.AppName;
                            logUpdate.LicenseID = getHardDDorMAC();
                            LogUpdate(logUpdate);

                            // Written only after all files are staged, so the marker means a
                            // complete set is waiting for installUpdatesFB.
                            File.WriteAllText(Path.Combine(updateFolder, "complete"), "");
                            if (form != null)
                            {
                                myProgress.progText = "Download completed!";
                                ((UpdateUI)form).label1.Invoke(new Action(() =>
                                {
                                    ((UpdateUI)form).label1.Text = myProgress.progText;
                                }));
                                // Declining leaves the marker in place, and the next start handles
                                // it through checkDownloaded.
                                if (MessageBox.Show("Download completed! The application needs to restart to install the updates. Do you want to continue?", "Updates", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                                {
                                    var startInfo = new ProcessStartInfo(Assembly.GetEntryAssembly().Location, "run2");
                                    startInfo.UseShellExecute = true;
                                    startInfo.Verb = "runas";
                                    Application.Exit();
                                    Process.Start(startInfo);
                                    Environment.Exit(0);
                                }
                            }

                            if (!myProgress.initialized)
                            {
                                myProgress = new zProgress();
                                return;
                            }
                            ((UpdateUI)form)?.loading1.Invoke(new Action(() =>
                            {
                                ((UpdateUI)form).loading1.Visible = false;
                            }));
                            ((UpdateUI)form)?.loading1.Invoke(new Action(() =>
                            {
                                ((UpdateUI)form).LiveUpdateBtn.Enabled = true;
                            }));
                            ((UpdateUI)form)?.loading1.Invoke(new Action(() =>
                            {
                                ((UpdateUI)form).StopBtn.Visible = false;
                            }));
                            ((UpdateUI)form)?.loading1.Invoke(new Action(() =>
                            {
                                ((UpdateUI)form).loading1.TickStart = false;
                            }));

                            break;
                        }
                }
            }
            catch (Exception)
            {
                if (form != null)
                {
                    MessageBox.Show("An error occurred. Please, try again later or download the latest update from the download web page", "Updates",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                if (form != null)
                {
                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = "";
                    }));
                }
                form?.Invoke(new Action(() =>
                {
                    form?.Refresh();
                }));
                form?.Invoke(new Action(() =>
                {
                    form?.Invalidate();
                }));
            }
            // Reset at the end of every finished path and after an error, so DoWork's initialized
            // check lets the next tick run.
            myProgress = new zProgress();
        }

        /// <summary>
        /// Update run that fetches version.txt and a zip from baseURI over plain HTTP with
        /// DownloadFileWithProgress. Here version.txt holds only the version text, and the local
        /// version comes from the executing assembly instead of AppSet. It keeps no myProgress
        /// state. A newer version downloads the zip with the form's progress bar, writes the
        /// marker, and offers an elevated restart with run2.
        /// </summary>
        private static void updateAvailableWeb()
        {
            // A local copy of the form lookup, taken once, so the whole run talks to the same
            // window instance.
            Form form = Application.OpenForms["UpdateUI"];
            if (File.Exists(Path.Combine(updateFolder, "complete")))
            {
                if (form == null)
                {
                    return;
                }
                else if (MessageBox.Show("Updates is already download. Restart the application to effect the updates. Restart Now?", "Updates", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                {
                    // Application.Restart relaunches without the runas verb, unlike the other
                    // paths.
                    Application.Restart();
                    return;
                }
                else if (((UpdateUI)form).label1.InvokeRequired)
                {
                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = "";
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Refresh();
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Invalidate();
                    }));
                }
            }
            else
            {
                if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                {
                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = "Checking Internet Connection";
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Refresh();
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Invalidate();
                    }));
                }
                if (!InternetAvailable())
                {
                    if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                    {
                        MessageBox.Show("No Internet connection available. Please, check your Internet settings", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        ((UpdateUI)form).label1.Invoke(new Action(() =>
                        {
                            ((UpdateUI)form).label1.Text = "";
                        }));
                        form.Invoke(new Action(() =>
                        {
                            form.Refresh();
                        }));
                        form.Invoke(new Action(() =>
                        {
                            form.Invalidate();
                        }));
                    }
                    return;
                }
                if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                {
                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                    {
                        ((UpdateUI)form).label1.Text = "Checking Updates";
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Refresh();
                    }));
                    form.Invoke(new Action(() =>
                    {
                        form.Invalidate();
                    }));
                }
                if (File.Exists(Path.Combine(updateFolder, "version.txt")))
                {
                    File.Delete(Path.Combine(updateFolder, "version.txt"));
                }
                if (!DownloadFileWithProgress(baseURI + "version.txt", Path.Combine(updateFolder, "version.txt")))
                {
                    if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                    {
                        MessageBox.Show("An error occurred. Please, try again later or download the latest update from the download web page", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        ((UpdateUI)form).label1.Invoke(new Action(() =>
                        {
                            ((UpdateUI)form).label1.Text = "";
                        }));
                        form.Invoke(new Action(() =>
                        {
                            form.Refresh();
                        }));
                        form.Invoke(new Action(() =>
                        {
                            form.Invalidate();
                        }));
                    }
                    return;
                }
                try
                {
                    int updateCompare = -1;
                    // The whole file text is parsed as the version, so the file holds just that
                    // value.
                    Version remoteVer = new Version(File.ReadAllText(Path.Combine(updateFolder, "version.txt")));
                    Version localVer = Assembly.GetExecutingAssembly().GetName().Version;
                    if (remoteVer > localVer)
                    {
                        updateCompare = 1;
                    }
                    if (remoteVer == localVer)
                    {
                        updateCompare = 0;
                    }
                    switch (updateCompare)
                    {
                        case 0:
                            {
                                if (form == null)
                                {
                                    return;
                                }
                                MessageBox.Show("Voila! You have the lastest updates installed", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                if (((UpdateUI)form).label1.InvokeRequired)
                                {
                                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                                    {
                                        ((UpdateUI)form).label1.Text = "";
                                    }));
                                    form.Invoke(new Action(() =>
                                    {
                                        form.Refresh();
                                    }));
                                    form.Invoke(new Action(() =>
                                    {
                                        form.Invalidate();
                                    }));
                                }
                                break;
                            }
                        case -1:
                            {
                                if (form == null)
                                {
                                    return;
                                }
                                MessageBox.Show("Voila! You have recent updates.", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                if (((UpdateUI)form).label1.InvokeRequired)
                                {
                                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                                    {
                                        ((UpdateUI)form).label1.Text = "";
                                    }));
                                    form.Invoke(new Action(() =>
                                    {
                                        form.Refresh();
                                    }));
                                    form.Invoke(new Action(() =>
                                    {
                                        form.Invalidate();
                                    }));
                                }
                                break;
                            }
                        default:
                            {
                                if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                                {
                                    ((UpdateUI)form).label1.Invoke(new Action(() =>
                                    {
                                        ((UpdateUI)form).label1.Text = "Downloading Updates";
                                    }));
                                    form.Invoke(new Action(() =>
                                    {
                                        form.Refresh();
                                    }));
                                    form.Invoke(new Action(() =>
                                    {
                                        form.Invalidate();
                                    }));
                                }
                                if (File.Exists(Path.Combine(updateFolder, AppSet.updateZipFileName)))
                                {
                                    File.Delete(Path.Combine(updateFolder, AppSet.updateZipFileName));
                                }
                                bool complete = false;
                                if (form != null)
                                {
                                    // With the form open the download drives its progressBar1;
                                    // without one it runs with no display.
                                    complete = DownloadFileWithProgress(baseURI + AppSet.updateZipFileName, Path.Combine(updateFolder, AppSet.updateZipFileName), ((UpdateUI)form).progressBar1);
                                }
                                else
                                {
                                    complete = DownloadFileWithProgress(baseURI + AppSet.updateZipFileName, Path.Combine(updateFolder, AppSet.updateZipFileName));
                                }

                                if (complete)
                                {
                                    File.WriteAllText(Path.Combine(updateFolder, "complete"), "");
                                    if (form != null)
                                    {
                                        if (MessageBox.Show("The application needs to restart to install the updates. Do you want to continue?", "Updates", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                                        {
                                            // Here Process.Start comes before Application.Exit,
                                            // and no Environment.Exit follows.
                                            Process.Start(new ProcessStartInfo(Assembly.GetEntryAssembly().Location, "run2")
                                            {
                                                UseShellExecute = true,
                                                Verb = "runas"
                                            });
                                            Application.Exit();
                                        }
                                    }
                                }
                                break;
                            }
                    }
                }
                catch (Exception)
                {
                    if (form != null && ((UpdateUI)form).label1.InvokeRequired)
                    {
                        MessageBox.Show("An error occurred. Please, try again later or download the latest update from the download web page", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        ((UpdateUI)form).label1.Invoke(new Action(() =>
                        {
                            ((UpdateUI)form).label1.Text = "";
                        }));
                        form.Invoke(new Action(() =>
                        {
                            form.Refresh();
                        }));
                        form.Invoke(new Action(() =>
                        {
                            form.Invalidate();
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Asks the web API whether updating is currently blocked for this product. The ProductID
        /// goes through LKey.Encrypt with a fixed key, is Base64-encoded, and is wrapped as
        /// {'Pr':'...'}; the reply is read as a JSON bool. Any failure returns true, so errors
        /// always count as not updatable.
        /// </summary>
        internal static bool IsNotUpdatable()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    byte[] key = Encoding.ASCII.GetBytes("UPDATE_SECRET_KEY_PLACEHOLDER_01");
                    byte[] data = Encoding.ASCII.GetBytes(AppSet.ProductID);
                    byte[] enc = LKey.Encrypt(key, data);
                    // Built by concatenation. No escaping is needed, because Base64 text only
                    // contains letters, digits, plus, slash and equals.
                    var content = new StringContent("{" + "'Pr':" + "'" + Convert.ToBase64String(enc) + "'" + "}", Encoding.UTF8, "application/json");
                    var request = client.PostAsync(webAddress + ISUPDATINGapi, content);
                    // Wait and Result block the calling thread until the request and the body read
                    // finish. Request failures arrive wrapped in an AggregateException and end in
                    // the catch.
                    request.Wait();
                    var respond = request.Result.Content.ReadAsStringAsync();
                    respond.Wait();
                    return JsonConvert.DeserializeObject<bool>(respond.Result.ToString());
                }
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Fetches the server's update file list for this product. The reply body is a JSON string
        /// whose content is itself JSON, so it is deserialized twice: first to the inner string,
        /// then to List&lt;UpdateFile&gt;. Any failure gives an empty list, which updateFromFB
        /// reads as nothing to update.
        /// </summary>
        internal static List<UpdateFile> UpdateFiles()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    byte[] key = Encoding.ASCII.GetBytes("UPDATE_SECRET_KEY_PLACEHOLDER_01");
                    byte[] data = Encoding.ASCII.GetBytes(AppSet.ProductID);
                    byte[] enc = LKey.Encrypt(key, data);
                    var content = new StringContent("{" + "'Pr':" + "'" + Convert.ToBase64String(enc) + "'" + "}", Encoding.UTF8, "application/json");
                    var request = client.PostAsync(webAddress + UPDATELINKSapi, content);
                    request.Wait();
                    var respond = request.Result.Content.ReadAsStringAsync();
                    respond.Wait();
                    // Example: a body that is the quoted string "[]" first yields the text [] and
                    // then an empty list.
                    return JsonConvert.DeserializeObject<List<UpdateFile>>(JsonConvert.DeserializeObject<string>(respond.Result.ToString()));
                }
            }
            catch (Exception)
            {
                return new List<UpdateFile>();
            }
        }

        /// <summary>
        /// Posts the machine ID from getHardDDorMAC, run through LKey.Encrypt with the second fixed
        /// byte string, to the license check route. Returns the raw reply text, or the string false
        /// on any error.
        /// </summary>
        internal static string checkServer()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // Here the fixed bytes go first and the machine ID second, the same argument
                    // order the other calls use for key and data.
                    byte[] val = Encoding.ASCII.GetBytes("UPDATE_SECRET_KEY_PLACEHOLDER_02");
                    byte[] key = Encoding.ASCII.GetBytes(getHardDDorMAC());
                    byte[] enc = LKey.Encrypt(val, key);
                    var content = new StringContent("{" + "'Pr':" + "'" + Convert.ToBase64String(enc) + "'" + "}", Encoding.UTF8, "application/json");
                    var request = client.PostAsync(webAddress + "api/LicenseAuth/CheckValid", content);
                    request.Wait();
                    var respond = request.Result.Content.ReadAsStringAsync();
                    respond.Wait();
                    return respond.Result.ToString();
                }
            }
            catch (Exception ex)
            {
                string dvv = ex.Message;
                return "false";
            }
        }

        /// <summary>
        /// Posts a usage record with the machine ID, ProductID, the host's Schoolname and
        /// LicenseStatus when a handler is attached, and the app version. The record is serialized
        /// to JSON, encrypted with the second fixed key, and sent as {'Pr':'...'}. Returns the
        /// reply text, or the string false on any failure, including a failing getHardDDorMAC.
        /// </summary>
        internal static string LogUser()
        {
            try
            {
                string machineID = getHardDDorMAC();
                UpdateCounter licenseVerification = new UpdateCounter();
                if (getLicenseStatus != null)
                {
                    licenseVerification = getLicenseStatus(null, EventArgs.Empty);
                }
                UserCounter usercount = new UserCounter
                {
                    MachineID = machineID,
                    ProductID = AppSet.ProductID,
                    UserDetails = licenseVerification.Schoolname,
                    LicenseStatus = licenseVerification.LicenseStatus,
                    ProductVersion = AppSet.AppVersion.ToString()
                };
                using (var client = new HttpClient())
                {
                    byte[] key = Encoding.ASCII.GetBytes("UPDATE_SECRET_KEY_PLACEHOLDER_02");
                    // Encoding.ASCII turns any non-ASCII character in the JSON, for example in
                    // Schoolname, into a question mark before encryption.
                    byte[] data = Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(usercount));
                    byte[] enc = LKey.Encrypt(key, data);
                    var content = new StringContent("{" + "'Pr':" + "'" + Convert.ToBase64String(enc) + "'" + "}", Encoding.UTF8, "application/json");
                    var request = client.PostAsync(webAddress + "api/update/Log", content);
                    request.Wait();
                    HttpResponseMessage response = request.Result;
                    var respond = response.Content.ReadAsStringAsync();
                    respond.Wait();
                    return respond.Result.ToString();
                }
            }
            catch (Exception)
            {
                return "false";
            }
        }

        /// <summary>
        /// Same envelope as LogUser, carrying the UpdateCounter built by the caller with the old
        /// and new versions. It posts to the update log route and returns the reply text, or false
        /// on any failure.
        /// </summary>
        internal static string LogUpdate(UpdateCounter updateUser)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    byte[] key = Encoding.ASCII.GetBytes("UPDATE_SECRET_KEY_PLACEHOLDER_02");
                    byte[] data = Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(updateUser));
                    byte[] enc = LKey.Encrypt(key, data);
                    var content = new StringContent("{" + "'Pr':" + "'" + Convert.ToBase64String(enc) + "'" + "}", Encoding.UTF8, "application/json");
                    var request = client.PostAsync(webAddress + "api/update/logupdate", content);
                    request.Wait();
                    HttpResponseMessage response = request.Result;
                    var respond = response.Content.ReadAsStringAsync();
                    respond.Wait();
                    return respond.Result.ToString();
                }
            }
            catch (Exception)
            {
                return "false";
            }
        }

        /// <summary>
        /// Moves every staged file from updateFolder into the program folder, keeping the old
        /// copies in updateBackupFolder. For each relative path the folder levels are created under
        /// both roots. An existing program file is moved to the backup first, because File.Move
        /// won't overwrite, and then the staged file is moved in. Example: StartupPath\bin\a.dll
        /// goes to Backup\bin\a.dll, then Updates\bin\a.dll goes to StartupPath\bin\a.dll.
        /// </summary>
        private static void installUpdatesFB()
        {
            Form form = Application.OpenForms["UpdateUI"];
            try
            {
                var exePath = Application.StartupPath + "\\";
                var getUpdates = GetAllFilez(updateFolder, updateFolder);
                foreach (UpdateFile current in getUpdates)
                {
                    // The top-level marker is not a program file, so it is left for the folder
                    // delete below.
                    if (current.FileNamePath == "complete")
                    {
                        continue;
                    }
                    var arrPath = current.FileNamePath.Split(Path.DirectorySeparatorChar);
                    var strFoldersAdded = new List<string>();
                    for (var i = 0; i < arrPath.Length; i++)
                    {
                        if (i == arrPath.Length - 1)
                        {
                            // all folders added execpt for the target file alone
                            if (File.Exists(Path.Combine(exePath, string.Join(Path.DirectorySeparatorChar.ToString(), strFoldersAdded.ToArray()), arrPath[i])))
                            {
                                File.Move(Path.Combine(exePath, string.Join(Path.DirectorySeparatorChar.ToString(), strFoldersAdded.ToArray()), arrPath[i]),
                                    Path.Combine(updateBackupFolder, string.Join(Path.DirectorySeparatorChar.ToString(), strFoldersAdded.ToArray()), arrPath[i]));
                            }
                            File.Move(Path.Combine(updateFolder, string.Join(Path.DirectorySeparatorChar.ToString(), strFoldersAdded.ToArray()), arrPath[i]),
                                Path.Combine(exePath, string.Join(Path.DirectorySeparatorChar.ToString(), strFoldersAdded.ToArray()), arrPath[i]));
                        }
                        else
                        {
                            strFoldersAdded.Add(arrPath[i]);
                            var foldertoCreate = Path.Combine(exePath, string.Join(Path.DirectorySeparatorChar.ToString(), strFoldersAdded.ToArray()));
                            if (!Directory.Exists(foldertoCreate))
                            {
                                Directory.CreateDirectory(foldertoCreate);
                            }
                            Directory.CreateDirectory(Path.Combine(updateBackupFolder, string.Join(Path.DirectorySeparatorChar.ToString(), strFoldersAdded.ToArray())));
                        }
                    }
                }
                // Deleting the whole Updates folder also removes the marker, so the restart after
                // this doesn't install again; InitializeUpdate recreates the folder.
                Directory.Delete(updateFolder, true);
                MessageBox.Show("Updates were successfully installed", "Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                UpdateComplete = true;
            }
            catch (Exception ex)
            {
                // On failure the marker is removed, so the next start doesn't retry the install.
                // Files already swapped stay in place, and their previous copies remain in the
                // Backup folder until the next start clears it.
                if (form != null)
                {
                    if (File.Exists(Path.Combine(updateFolder, AppSet.updateZipFileName)))
                    {
                        File.Delete(Path.Combine(updateFolder, AppSet.updateZipFileName));
                    }
                }
                if (File.Exists(Path.Combine(updateFolder, "complete")))
                {
                    File.Delete(Path.Combine(updateFolder, "complete"));
                }
                MessageBox.Show(ex.Message, "Updates", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
        }

        /// <summary>
        /// Installs from the update zip instead of loose files. Each entry is checked to stay
        /// inside the program folder. An existing file or folder of the same name is moved into the
        /// Backup folder, and the entry is then extracted over the program folder with overwriting.
        /// </summary>
        private static void installUpdates()
        {
            Form form = Application.OpenForms["UpdateUI"];
            try
            {
                var exePath = Application.StartupPath + "\\";
                using (ZipFile zip = ZipFile.Read(Path.Combine(updateFolder, AppSet.updateZipFileName)))
                {
                    foreach (ZipEntry zipFile in zip)
                    {
                        // An entry name such as ../x.dll resolves outside the program folder and
                        // aborts the whole install with a message naming the entry.
                        if (!IsInsideFolder(exePath, exePath + zipFile.FileName))
                        {
                            throw new Exception("Invalid entry in update package: " + zipFile.FileName);
                        }
                        if (zipFile.IsDirectory)
                        {
                            if (Directory.Exists(exePath + zipFile.FileName))
                            {
                                Directory.Move(exePath + zipFile.FileName, updateBackupFolder + "\\" + zipFile.FileName);
                            }
                            zipFile.Extract(exePath, ExtractExistingFileAction.OverwriteSilently);
                        }
                        else
                        {
                            if (File.Exists(exePath + zipFile.FileName))
                            {
                                File.Move(exePath + zipFile.FileName, updateBackupFolder + "\\" + zipFile.FileName);
                            }
                            zipFile.Extract(exePath, ExtractExistingFileAction.OverwriteSilently);
                        }
                    }
                }
                // Success clears the zip and the marker, so the next start finds nothing staged.
                File.Delete(Path.Combine(updateFolder, AppSet.updateZipFileName));
                File.Delete(Path.Combine(updateFolder, "complete"));
                UpdateComplete = true;
            }
            catch (Exception ex)
            {
                // With a form open, a failure discards the zip and the marker and shows the error;
                // without one, both files stay for the next start.
                if (form != null)
                {
                    if (File.Exists(Path.Combine(updateFolder, AppSet.updateZipFileName)))
                    {
                        File.Delete(Path.Combine(updateFolder, AppSet.updateZipFileName));
                    }
                    if (File.Exists(Path.Combine(updateFolder, "complete")))
                    {
                        File.Delete(Path.Combine(updateFolder, "complete"));
                    }
                    MessageBox.Show(ex.Message, "Updates", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }
        }

        /// <summary>
        /// Builds the machine ID. It reads the serial number of the system drive's volume, writes
        /// it as hexadecimal with the characters reversed, and appends the uppercased text that
        /// follows the first 32 characters of a file under LocalAppData\Microsoft. Example: serial
        /// 305419896 is 12345678 in hex, reversed to 87654321, then the suffix is added. If the
        /// volume query fails, a message is shown and the fixed default in volname goes through the
        /// same check instead.
        /// </summary>
        private static string getHardDDorMAC()
        {
            string volname = "6X96DF4D7HG";
            // Drive root of the system folder, for example C:\, built from its first letter.
            string UserIDc = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)).Substring(0, 1) + ":\\";
            string InPath = Path.Combine(Environment.GetEnvironmentVariable("LocalAppData"), "Microsoft", "_01");
            // The file must exist and hold at least 32 characters; otherwise ReadAllText or
            // Substring throws and the exception goes to the caller.
            string _FileSystemName = File.ReadAllText(InPath);
            _FileSystemName = _FileSystemName.Substring(32);

            UInt32 serNum = 0;
            UInt32 maxCompLength = 0;
            StringBuilder VolLabel = new StringBuilder(256);
            UInt32 VolFlags = 0;
            StringBuilder FSName = new StringBuilder(256);

            long Ret;

            if ((Ret = GetVolumeInformation(
                        UserIDc,
                            VolLabel,
                            (UInt32)VolLabel.Capacity,
                            ref serNum,
                            ref maxCompLength,
                            ref VolFlags,
                            FSName,
                            (UInt32)FSName.Capacity)) == 0)
            {
                MessageBox.Show("Error getting volume information.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                long StrtoInt;
                if (!long.TryParse(serNum.ToString(), out StrtoInt))
                {
                    return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();
                }
                // The serial, as a decimal string, replaces the default in volname.
                volname = StrtoInt.ToString();
            }
            long StrtoIntd;
            // A numeric volname becomes uppercase hexadecimal with its characters reversed; a
            // non-numeric one is used as is.
            if (!long.TryParse(volname, out StrtoIntd))
            {
                return volname + _FileSystemName.ToUpper();
            }
            else
            {
                return new string(StrtoIntd.ToString("X").ToCharArray().Reverse().ToArray()) + (_FileSystemName.ToUpper());
            }
        }
    }
}
