/*
 * Fills a ListView, in tree order, with the HTTP shortcuts that are watched and report a change,
 * walking folders recursively. Each item keeps its TreeNode in Tag, so activating it can hand the
 * node back through AlertClicked.
 */
using System;
using System.Windows.Forms;
using FavCommonData;

namespace FavTree
{
	public class AlertClickedEventArgs : EventArgs
	{
		public TreeNode Node;
	}

	/// <summary>
	/// The alerts view: the tracked pages of a favorites tree that changed since the last visit.
	/// Activating an item raises AlertClicked with the page's tree node.
	/// </summary>
	public class AlertsList : ListView
	{
		public delegate void AlertClickedHandler(object sender, AlertClickedEventArgs e);
		public event AlertClickedHandler AlertClicked;

		public AlertsList()
		{
			Columns.Add("Changed pages", 300);
			ItemActivate += new EventHandler(OnItemActivate);
		}

		public void FillItems(TreeView Tree)
		{
			BeginUpdate();
			// Clearing first makes every call a full rebuild instead of an append; BeginUpdate and
			// EndUpdate stop a repaint for each added item.
			Items.Clear();
			FillItemsLevel(Tree.Nodes);
			EndUpdate();
		}

		private void FillItemsLevel(TreeNodeCollection Nodes)
		{
			foreach (TreeNode Node in Nodes)
			{
				FavTreeNodeData Data = Node.Tag as FavTreeNodeData;
				// Every Tag must be FavTreeNodeData; nodes that are neither HTTP shortcuts nor
				// folders are skipped.
				if (Data.NodeType == FavNodeType.InternetShortcutHttp)
				{
					InternetShortcutData ISD = Data.SpecificData as InternetShortcutData;
					if (ISD != null && ISD.AutoWatch && Data.WasChanged())
					{
						ListViewItem Item = new ListViewItem(Node.Text);
						Item.ToolTipText = Data.URL;
						Item.Tag = Node;
						Items.Add(Item);
					}
				}
				else if (Data.NodeType == FavNodeType.Folder)
				{
					FillItemsLevel(Node.Nodes);
				}
			}
		}

		private void OnItemActivate(object sender, EventArgs e)
		{
			// Nothing happens with no selection or no subscriber; with several items selected only
			// the first is reported.
			if (SelectedItems.Count == 0 || AlertClicked == null)
				return;
			AlertClickedEventArgs Args = new AlertClickedEventArgs();
			Args.Node = SelectedItems[0].Tag as TreeNode;
			AlertClicked(this, Args);
		}
	}
}
