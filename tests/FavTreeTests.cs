using System;
using System.Windows.Forms;
using FavCommonData;
using FavTree;
using Xunit;

namespace Norvevo.Tests
{
    public class FavTreeTests
    {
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

        [Fact]
        public void AlertsListShowsOnlyTrackedPagesChangedSinceTheLastVisit()
        {
            HistoryData.HistoryList.Clear();
            FavTree.FavTree tree = new FavTree.FavTree();
            TreeNode folder = Node("News", FavNodeType.Folder, -1);
            folder.Nodes.Add(Page("changed", true, DateTime.Now));
            folder.Nodes.Add(Page("unchanged", true, InternetShortcutData.NeverTime));
            folder.Nodes.Add(Page("untracked", false, DateTime.Now));
            TreeNode visited = Page("visited", true, DateTime.Now.AddDays(-1));
            HistoryData.AddVisit("http://visited.example/", true);
            tree.Nodes.Add(folder);
            tree.Nodes.Add(visited);

            AlertsList alerts = new AlertsList();
            alerts.FillItems(tree);

            Assert.Single(alerts.Items);
            Assert.Equal("changed", alerts.Items[0].Text);
            Assert.Same(folder.Nodes[0], alerts.Items[0].Tag);
        }
    }
}
