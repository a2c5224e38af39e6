/*
 * Exercises the update code that runs without a server. It covers initialization of the app's
 * Updates and Backup folders and the update window's display of, and reaction to, a shared
 * progress state. It also covers the file-listing helpers over local folders and over a flat node
 * list from the cloud storage client. The window test sets the static progress object before
 * showing the window and resets it afterwards, because other tests read the same static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CG.Web.MegaApiClient;
using LorsaRix.Update;
using Xunit;

namespace LorsaRix.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void InitializeUpdate_CreatesUpdatesAndEmptiesBackup()
        {
            string localAppData = Helpers.NewLocalAppData();
            // A pre-filled Backup folder shows that initialization empties it without removing the
            // folder itself.
            string backup = Path.Combine(localAppData, "LorsaRix", "U1", "Backup");
            Directory.CreateDirectory(backup);
            File.WriteAllText(Path.Combine(backup, "old.dll"), "old");

            IUpdate.InitializeUpdate(new UpdateSetting { AppName = "U1", ProductID = "U1", AppVersion = new Version(1, 0) });

            Assert.True(Directory.Exists(Path.Combine(localAppData, "LorsaRix", "U1", "Updates")));
            Assert.Empty(Directory.GetFileSystemEntries(backup));
        }

        [Fact]
        public void UpdateUI_ShowsRunningCheck_AndStopEndsIt()
        {
            // The window reads this state when it is shown, so the state must be set before the
            // window is created.
            IUpdate.myProgress = new zProgress { initialized = true, downloading = true, progText = "Downloading Updates 40%" };
            using (var ui = new UpdateUI())
            {
                ui.Show();
                Helpers.PumpUntil(() => ui.Visible);

                Assert.Equal("Downloading Updates 40%", ui.label1.Text);
                Assert.True(ui.StopBtn.Visible);
                Assert.False(ui.LiveUpdateBtn.Enabled);
                Assert.True(ui.loading1.Visible && ui.loading1.TickStart);

                // Stop resets the shared progress to uninitialized and returns the buttons and
                // loading indicator to their idle state.
                ui.StopBtn.PerformClick();

                Assert.False(IUpdate.myProgress.initialized);
                Assert.True(ui.LiveUpdateBtn.Enabled);
                Assert.False(ui.StopBtn.Visible);
                Assert.False(ui.loading1.Visible || ui.loading1.TickStart);
            }
            // A blank progress object is put back so later tests do not see this test's state.
            IUpdate.myProgress = new zProgress();
        }

        [Fact]
        public void FileLists_AreRelativeToTheirFolder()
        {
            string folder = Helpers.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "b");
            string[] expected = { "a.txt", Path.Combine("sub", "b.txt") };

            // GetAllFilez takes the folder to list and the folder the names are made relative to;
            // passing the same folder twice gives names like sub/b.txt with the platform
            // separator.
            Assert.Equal(expected, IUpdate.GetAllFilez(folder, folder).Select(f => f.FileNamePath).OrderBy(n => n));
            // GetAllFiles lists names relative to the program's folder, where LorsaRix.Update.dll stands.
            Assert.Contains("LorsaRix.Update.dll", IUpdate.GetAllFiles(Path.GetDirectoryName(typeof(IUpdate).Assembly.Location)).Select(f => f.FileName));

            // A flat list linked by parent IDs: root "p" holds a.txt and sub, sub holds b.txt and
            // deep, and deep holds c.txt.
            var nodes = new List<INode>
            {
                new Node("p", null, "Product", NodeType.Directory),
                new Node("a", "p", "a.txt", NodeType.File),
                new Node("s", "p", "sub", NodeType.Directory),
                new Node("b", "s", "b.txt", NodeType.File),
                new Node("d", "s", "deep", NodeType.Directory),
                new Node("c", "d", "c.txt", NodeType.File)
            };
            // Paths built from nodes are expected with backslashes whatever the platform
            // separator, and without the root folder's name, so three levels down gives
            // "sub\deep\c.txt".
            Assert.Equal(new[] { "a.txt", "sub\\b.txt", "sub\\deep\\c.txt" },
                IUpdate.GetAllFilesfromNode(nodes, "p", "Product").Select(f => f.FileName).OrderBy(n => n));
        }

        /// <summary>
        /// A minimal node with a fixed size and modification date, enough for the listing helper to
        /// walk.
        /// </summary>
        class Node : INode
        {
            public Node(string id, string parentId, string name, NodeType type)
            {
                Id = id;
                ParentId = parentId;
                Name = name;
                Type = type;
            }

            public string Id { get; }
            public string ParentId { get; }
            public string Name { get; }
            public NodeType Type { get; }
            public long Size { get { return 1; } }
            public DateTime? ModificationDate { get { return new DateTime(2020, 1, 1); } }
        }
    }
}
