using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The libraries keep their state in static classes, and the tests set process-wide variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorsaRix.Tests
{
    static class Helpers
    {
        /// <summary>A new empty folder under the system's temp folder.</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "lorsarix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Points %LocalAppData% at a new folder that has, as on Windows, its Microsoft subfolder.</summary>
        public static string NewLocalAppData()
        {
            string folder = NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "Microsoft"));
            Environment.SetEnvironmentVariable("LocalAppData", folder);
            return folder;
        }

        /// <summary>The output folder of a project of the solution, built in the tests' configuration.</summary>
        public static string ProjectOutput(string project)
        {
            var testDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(testDir.Parent.Parent.Parent.Parent.FullName, project, "bin", testDir.Parent.Name, testDir.Name);
        }

        public static string Run(string file, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }

        /// <summary>Lets the UI thread handle its messages until the condition holds or the time is up.</summary>
        public static bool PumpUntil(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }
    }
}
