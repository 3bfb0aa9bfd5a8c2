/*
 * Checks FavTreeDataSyncronizer in both directions. It loads a favorites folder into a tree,
 * writes tree edits back as file and folder changes, and carries changes on disk into a shown
 * panel's tree and alerts list. xUnit builds a new instance per test, so the constructor gives
 * each test its own freshly filled folder and tree. Dispose releases the synchronizer afterwards.
 * The node order and types asserted come from the four files the constructor writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FavCommonData;
using FavDataSyncronizer;
using FavUIControl;
using Xunit;

namespace Norvevo.Tests
{
    public class SyncronizerTests : IDisposable
    {
        /// <summary>
        /// A new GUID-named folder per instance keeps the tests from reading each other's files.
        /// </summary>
        private readonly string Favorites = TestData.Root + "Favorites-" + Guid.NewGuid().ToString("N");
        private readonly FavTreeDataSyncronizer Syncronizer = new FavTreeDataSyncronizer();
        private readonly TreeView Tree = new FavTree.FavTree();

        public SyncronizerTests()
        {
            // A folder that no other test's Favorites hold: the programs that other tests started
            // go on watching the shared data folder.
            Directory.CreateDirectory(Favorites + "\\Papers");
            // The [DEFAULT] section's BASEURL comes first; the node's URL must come from the URL
            // line instead.
            File.WriteAllText(Favorites + "\\Papers\\Daily.url", "[DEFAULT]\r\nBASEURL=http://x/\r\n[InternetShortcut]\r\nURL=http://daily.example/\r\n");
            File.WriteAllText(Favorites + "\\Files.url", "[InternetShortcut]\r\nURL=ftp://files.example/pub/\r\n");
            // The empty .lnk still becomes a local shortcut node, while desktop.ini gives none,
            // which is why the tree has three roots.
            File.WriteAllText(Favorites + "\\Notes.lnk", "");
            File.WriteAllText(Favorites + "\\desktop.ini", "");
            SystemData.FavoritesPath = Favorites;
            // SystemData.FavoritesPath must be set before this call, which fills Tree from that
            // folder.
            Syncronizer.SyncronizeTree(Tree);
        }

        public void Dispose()
        {
            Syncronizer.Dispose();
        }

        private static FavTreeNodeData Data(TreeNode node)
        {
            return (FavTreeNodeData)node.Tag;
        }

        [Fact]
        public void FillsTheTreeFromTheFavoritesFolder()
        {
            // Three nodes from four entries: the Papers folder first, then Files and Notes.
            Assert.Equal(3, Tree.Nodes.Count);
            TreeNode papers = Tree.Nodes[0];
            Assert.Equal("Papers", papers.Text);
            Assert.Equal(FavNodeType.Folder, Data(papers).NodeType);

            TreeNode daily = papers.Nodes[0];
            Assert.Equal("Daily", daily.Text);
            Assert.Equal(FavNodeType.InternetShortcutHttp, Data(daily).NodeType);
            Assert.Equal("http://daily.example/", Data(daily).URL);
            Assert.IsType<InternetShortcutData>(Data(daily).SpecificData);

            TreeNode files = Tree.Nodes[1];
            // InternetShortcutFpt, spelled as declared, is the type given to an ftp URL.
            Assert.Equal(FavNodeType.InternetShortcutFpt, Data(files).NodeType);
            Assert.Equal("ftp://files.example/pub/", Data(files).URL);
            Assert.Equal(FavNodeType.LocalShortcutFile, Data(Tree.Nodes[2]).NodeType);
        }

        [Fact]
        public void TreeChangesReachTheFiles()
        {
            TreeNode papers = Tree.Nodes[0];
            TreeNode daily = papers.Nodes[0];

            // Renaming renames the file on disk and updates the node's text.
            Syncronizer.NodeRenamed(daily, "Morning");
            Assert.Equal("Morning", daily.Text);
            Assert.True(File.Exists(Favorites + "\\Papers\\Morning.url"));
            Assert.False(File.Exists(Favorites + "\\Papers\\Daily.url"));

            // The tree is changed first and the synchronizer told afterwards, with the former
            // parent papers; the file then moves to the root folder.
            papers.Nodes.Remove(daily);
            Tree.Nodes.Add(daily);
            Syncronizer.NodeMoved(daily, papers, null);
            Assert.True(File.Exists(Favorites + "\\Morning.url"));
            Assert.False(File.Exists(Favorites + "\\Papers\\Morning.url"));

            Tree.Nodes.Remove(papers);
            // The node is taken out of the tree first; the call then deletes the now empty Papers
            // folder.
            Syncronizer.NodeRemoved(papers, null);
            Assert.False(Directory.Exists(Favorites + "\\Papers"));

            TreeNode added = new TreeNode("Added");
            FavTreeNodeData data = new FavTreeNodeData();
            data.NodeType = FavNodeType.InternetShortcutHttp;
            data.URL = "http://added.example/";
            added.Tag = data;
            Tree.Nodes.Add(added);
            // The node must already be in the tree with a FavTreeNodeData tag; the file name comes
            // from the node text.
            Syncronizer.NodeAdded(added);
            Assert.Contains("URL=http://added.example/", File.ReadAllText(Favorites + "\\Added.url"));

            // NodeChanged rewrites the URL line of the existing file.
            Syncronizer.NodeChanged(added, "http://changed.example/");
            Assert.Contains("URL=http://changed.example/", File.ReadAllText(Favorites + "\\Added.url"));
        }

        [Fact]
        public void ChangesOnDiskReachThePanel()
        {
            // The panel runs the program's own synchronizer; a second one reading the same data
            // files can hold one open just as the panel saves it, and Mono then refuses the save.
            Syncronizer.Dispose();
            // Daily is saved as tracked and already alerted ten minutes ago, so it shows in the
            // hot list until a newer visit.
            InternetShortcutData daily = new InternetShortcutData();
            daily.AutoWatch = true;
            daily.LastChange = daily.AlertedAt = DateTime.Now.AddMinutes(-10);
            daily.Alerted = true;
            daily.Save("Papers\\Daily");

            Form host = new Form();
            FavUiCtrl panel = new FavUiCtrl();
            host.Controls.Add(panel);
            host.Show();
            try
            {
                TreeView tree = (TreeView)panel.Controls["FavoritesTree"];
                ListView alerts = (ListView)panel.Controls["AlertsListView"];
                Directory.CreateDirectory(Favorites + "\\Papers\\Created");
                // The folder created on disk joins Daily under Papers, making two children.
                PanelTests.PumpUntil(() => tree.Nodes[0].Nodes.Count == 2);
                Assert.Contains("Created", tree.Nodes[0].Nodes.Cast<TreeNode>().Select(node => node.Text));
                File.WriteAllText(Favorites + "\\Example.url", "[InternetShortcut]\r\nURL=http://example.com/\r\n");
                PanelTests.PumpUntil(() => tree.Nodes.Count == 4);
                // Example lands after the folder and before Files, following folders first and
                // then text order.
                Assert.Equal(new[] { "Papers", "Example", "Files", "Notes" }, tree.Nodes.Cast<TreeNode>().Select(node => node.Text));

                ((ToolStrip)panel.Controls["toolStrip1"]).Items["HotListTbbtn"].PerformClick();
                Assert.Equal("Daily", alerts.Items[0].Text);
                // The helper object records the visit in History.dat.
                HistoryData.AddVisit("http://daily.example/", false);
                // Saving History.dat is what the panel reacts to; this visit is newer than the
                // alert.
                HistoryData.Save();
                PanelTests.PumpUntil(() => alerts.Items.Count == 0);
                Assert.Empty(alerts.Items);
                daily.Load("Papers\\Daily");
                // Clearing the alert is also written back to Daily's data.
                Assert.False(daily.Alerted);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
