/*
 * Exercises the favorites tree control. It checks the node sorter's ordering, painting of deep and
 * data-less nodes on a shown form, a drop that would put a folder inside its own child, and the
 * alerts list built from a tree. Node builds a TreeNode whose Tag is a FavTreeNodeData holding the
 * type and order. Page adds a URL derived from the text and an InternetShortcutData carrying the
 * watch flag and last change time. Tests that need real window handles put the tree on a form
 * through ShownTree and close that form in a finally block.
 */
using System;
using System.Windows.Forms;
using FavCommonData;
using FavTree;
using Xunit;

namespace Norvevo.Tests
{
    public class FavTreeTests
    {
        /// <summary>
        /// Every node these tests build carries its FavTreeNodeData in Tag. An order of -1 marks a
        /// node with no fixed position, as the sorter test shows.
        /// </summary>
        private static TreeNode Node(string text, FavNodeType type, int order)
        {
            FavTreeNodeData data = new FavTreeNodeData();
            data.NodeType = type;
            data.Order = order;
            TreeNode node = new TreeNode(text);
            node.Tag = data;
            return node;
        }

        [Fact]
        public void SorterPutsOrderedNodesFirstThenFoldersThenText()
        {
            TreeNode[] nodes = {
                Node("A", FavNodeType.InternetShortcutHttp, -1), Node("b", FavNodeType.Folder, -1),
                Node("two", FavNodeType.InternetShortcutHttp, 2), Node("c", FavNodeType.InternetShortcutHttp, -1),
                Node("zero", FavNodeType.Folder, 0) };
            // Nodes with order zero or more come first by ascending order (zero before two),
            // whatever their type. The rest put folders before other nodes (b), then go by text (A
            // before c).
            Array.Sort(nodes, new FavTree.FavTree.NodeSorter());
            Assert.Equal(new[] { "zero", "two", "b", "A", "c" }, Array.ConvertAll(nodes, n => n.Text));
        }

        private static TreeNode Page(string text, bool autoWatch, DateTime lastChange)
        {
            TreeNode node = Node(text, FavNodeType.InternetShortcutHttp, -1);
            FavTreeNodeData data = (FavTreeNodeData)node.Tag;
            data.URL = "http://" + text + ".example/";
            InternetShortcutData isd = new InternetShortcutData();
            isd.AutoWatch = autoWatch;
            isd.LastChange = lastChange;
            data.SpecificData = isd;
            return node;
        }

        /// <summary>
        /// Showing the host form creates the tree's window handle, which painting, node bounds and
        /// drag handling need. The caller must close the form.
        /// </summary>
        private static FavTree.FavTree ShownTree(Form host)
        {
            FavTree.FavTree tree = new FavTree.FavTree();
            tree.Dock = DockStyle.Fill;
            host.Controls.Add(tree);
            host.Show();
            return tree;
        }

        [Fact]
        public void PaintsDeepFoldersAndNodesWithoutData()
        {
            // The service's window is up, so folders are painted after the news below them.
            Form host = new Form();
            host.Text = SystemData.ProgramTitle + " " + SystemData.Version;
            FavTree.FavTree tree = ShownTree(host);
            Exception thrown = null;
            // Exceptions raised while messages are handled go to Application.ThreadException
            // rather than out of DoEvents, so this handler keeps the exception for the assertion.
            // It is removed in finally so later tests are not affected.
            System.Threading.ThreadExceptionEventHandler record = (s, e) => thrown = e.Exception;
            Application.ThreadException += record;
            try
            {
                // Six levels of folders, the deepest holding a page and a node the tree has no
                // data for.
                TreeNodeCollection level = tree.Nodes;
                for (int i = 0; i < 6; i++)
                {
                    TreeNode folder = Node("Level" + i, FavNodeType.Folder, -1);
                    level.Add(folder);
                    level = folder.Nodes;
                }
                level.Add(Page("deep", true, DateTime.Now));
                // This node has no Tag, so painting has to cope with a node that has no
                // FavTreeNodeData.
                level.Add(new TreeNode("bare"));
                tree.ExpandAll();
                tree.Refresh();
                // DoEvents handles the paint messages queued by ExpandAll and Refresh before the
                // check runs.
                Application.DoEvents();
                Assert.Null(thrown);
            }
            finally
            {
                Application.ThreadException -= record;
                host.Close();
            }
        }

        [Fact]
        public void FolderDroppedIntoItsOwnSubfolderStaysWhereItWas()
        {
            Form host = new Form();
            FavTree.FavTree tree = ShownTree(host);
            try
            {
                TreeNode outer = Node("Outer", FavNodeType.Folder, -1), inner = Node("Inner", FavNodeType.Folder, -1);
                outer.Nodes.Add(inner);
                inner.Nodes.Add(Page("page", false, InternetShortcutData.NeverTime));
                tree.Nodes.Add(outer);
                outer.Expand();
                Application.DoEvents();
                int moves = 0;
                // Counts NodeMoved raisings; the refused drop must raise none.
                tree.NodeMoved += (s, e) => moves++;

                // Outer is dragged and let go over the middle of Inner's row.
                Cursor.Position = tree.PointToScreen(new System.Drawing.Point(inner.Bounds.Left + 5, inner.Bounds.Top + inner.Bounds.Height / 2));
                // OnDragDrop is protected, so it is reached through reflection with Outer as the
                // dragged data. The event's own coordinates are 0,0, and the position over Inner
                // is given only through Cursor.Position set above.
                typeof(Control).GetMethod("OnDragDrop", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(tree, new object[] { new DragEventArgs(new DataObject(outer), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move) });

                Assert.Same(outer, tree.Nodes[0]);
                Assert.Same(outer, inner.Parent);
                Assert.Equal(0, moves);
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void AlertsListShowsOnlyTrackedPagesChangedSinceTheLastVisit()
        {
            // HistoryData.HistoryList is static and shared with other tests, so it is cleared
            // before any visit is recorded.
            HistoryData.HistoryList.Clear();
            FavTree.FavTree tree = new FavTree.FavTree();
            TreeNode folder = Node("News", FavNodeType.Folder, -1);
            folder.Nodes.Add(Page("changed", true, DateTime.Now));
            folder.Nodes.Add(Page("unchanged", true, InternetShortcutData.NeverTime));
            folder.Nodes.Add(Page("untracked", false, DateTime.Now));
            TreeNode visited = Page("visited", true, DateTime.Now.AddDays(-1));
            // This visit is newer than the page's last change, which was a day earlier, so visited
            // is expected to drop out of the list.
            HistoryData.AddVisit("http://visited.example/", true);
            tree.Nodes.Add(folder);
            tree.Nodes.Add(visited);

            AlertsList alerts = new AlertsList();
            alerts.FillItems(tree);

            // Only changed survives: unchanged has NeverTime as its last change, untracked has
            // AutoWatch off, and visited was seen after its change. The folder gives no item of
            // its own, yet its child is still found.
            Assert.Single(alerts.Items);
            Assert.Equal("changed", alerts.Items[0].Text);
            Assert.Same(folder.Nodes[0], alerts.Items[0].Tag);
        }
    }
}
