using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LorsaRix.Tests
{
    public class InstallTests
    {
        /// <summary>
        /// Install at the next start, in the example copied to a folder of its own: the downloaded
        /// files go into the program's folder, a replaced one into Backup, and the program starts again.
        /// </summary>
        [Fact]
        public void NextStart_InstallsDownloadedUpdates_AndStartsAgain()
        {
            string program = CopyExample();
            Directory.CreateDirectory(Path.Combine(program, "sub"));
            File.WriteAllText(Path.Combine(program, "sub", "changed.txt"), "old");
            string localAppData = Helpers.NewFolder();
            Directory.CreateDirectory(Path.Combine(localAppData, "Microsoft"));
            string updates = Path.Combine(localAppData, "LorsaRix", "Example", "Updates");
            string backup = Path.Combine(localAppData, "LorsaRix", "Example", "Backup");
            Directory.CreateDirectory(Path.Combine(updates, "sub"));
            File.WriteAllText(Path.Combine(updates, "new.txt"), "new");
            File.WriteAllText(Path.Combine(updates, "sub", "changed.txt"), "changed");
            File.WriteAllText(Path.Combine(updates, "complete"), "");

            Process first = Start(program, localAppData);
            try
            {
                string box = Helpers.Run("timeout", "60 xdotool search --sync --onlyvisible --name ^Updates$");
                Assert.NotEqual("", box);
                Assert.Equal("new", File.ReadAllText(Path.Combine(program, "new.txt")));
                Assert.Equal("changed", File.ReadAllText(Path.Combine(program, "sub", "changed.txt")));
                Assert.Equal("old", File.ReadAllText(Path.Combine(backup, "sub", "changed.txt")));

                Helpers.Run("xdotool", "windowactivate --sync " + box.Split('\n')[0] + " key Return");
                Assert.True(first.WaitForExit(30000));
                Assert.NotEqual("", Helpers.Run("timeout", "60 xdotool search --sync --onlyvisible --name ^LorsaRix.Example$"));
                Assert.False(File.Exists(Path.Combine(updates, "complete")));
                Assert.Empty(Directory.GetFileSystemEntries(backup));
            }
            finally
            {
                EndAll(program);
            }
        }

        /// <summary>
        /// An update that can't be installed (here a file where the program has a folder) is
        /// reported, and the program starts again without it instead of retrying at each start.
        /// </summary>
        [Fact]
        public void NextStart_ReportsAnUpdateThatCannotBeInstalled_AndStartsWithoutIt()
        {
            string program = CopyExample();
            Directory.CreateDirectory(Path.Combine(program, "data"));
            string localAppData = Helpers.NewFolder();
            Directory.CreateDirectory(Path.Combine(localAppData, "Microsoft"));
            string updates = Path.Combine(localAppData, "LorsaRix", "Example", "Updates");
            Directory.CreateDirectory(updates);
            File.WriteAllText(Path.Combine(updates, "data"), "new");
            File.WriteAllText(Path.Combine(updates, "complete"), "");

            Process first = Start(program, localAppData);
            try
            {
                string box = Helpers.Run("timeout", "60 xdotool search --sync --onlyvisible --name ^Updates$");
                Assert.NotEqual("", box);
                Assert.False(File.Exists(Path.Combine(updates, "complete")));

                Helpers.Run("xdotool", "windowactivate --sync " + box.Split('\n')[0] + " key Return");
                Assert.True(first.WaitForExit(30000));
                Assert.NotEqual("", Helpers.Run("timeout", "60 xdotool search --sync --onlyvisible --name ^LorsaRix.Example$"));
            }
            finally
            {
                EndAll(program);
            }
        }

        static string CopyExample()
        {
            string program = Helpers.NewFolder();
            foreach (string file in Directory.GetFiles(Helpers.ProjectOutput("example")))
            {
                File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
            }
            return program;
        }

        static Process Start(string program, string localAppData)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(program, "Example.exe")) { UseShellExecute = false };
            start.EnvironmentVariables["LocalAppData"] = localAppData;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        static void EndAll(string program)
        {
            // The restarted program is no child of this process: it is found by its folder.
            foreach (string pid in Helpers.Run("pgrep", "-f " + program).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Process.GetProcessById(int.Parse(pid)).Kill();
            }
        }
    }
}
