/*
 * Shows a modal form with an editable name, the URL as a read-only label and a drop-down of every
 * folder in a favorites TreeView, listed depth first under a root entry. The constructor walks the
 * tree once to fill the drop-down. OnOk checks the name, copies the result into the public fields
 * and closes the dialog with OK. Cancel leaves both fields at null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FavCommonData;

namespace FavProperties
{
	/// <summary>
	/// Asks for the name of a new favorite and the folder of the tree it goes in. On OK,
	/// TargetTitle holds the name and TargetParent the folder's node, or null for the root.
	/// </summary>
	public class AddToFavoriteDlg : Form
	{
		/// <summary>
		/// Set only by OnOk, so after Cancel it is still null.
		/// </summary>
		public string TargetTitle;
		public TreeNode TargetParent;

		private TextBox TitleBox = new TextBox();
		private ComboBox FolderCombo = new ComboBox();
		private Button OkBtn = new Button();
		private Button CancelBtn = new Button();

		/// <summary>
		/// Drop-down entry wrapping a folder node; ToString is the shown text, so a folder News
		/// inside Tech reads Favorites\Tech\News, and a null Node is the root.
		/// </summary>
		private class FolderItem
		{
			public TreeNode Node;
			public override string ToString()
			{
				return (Node == null) ? "Favorites" : "Favorites\\" + Node.FullPath;
			}
		}

		public AddToFavoriteDlg(string Title, string URL, TreeView Tree)
		{
			SuspendLayout();
			Label TitleLbl = new Label();
			TitleLbl.Text = "Name:";
			TitleLbl.Location = new Point(8, 12);
			TitleLbl.Size = new Size(60, 20);
			TitleBox.Text = Title;
			TitleBox.Location = new Point(70, 10);
			TitleBox.Size = new Size(300, 20);

			Label URLLbl = new Label();
			URLLbl.Text = URL;
			URLLbl.AutoEllipsis = true;
			URLLbl.Location = new Point(70, 36);
			URLLbl.Size = new Size(300, 20);

			Label FolderLbl = new Label();
			FolderLbl.Text = "Create in:";
			FolderLbl.Location = new Point(8, 62);
			FolderLbl.Size = new Size(60, 20);
			// DropDownList blocks free typing, so SelectedItem is always one of the FolderItems.
			FolderCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			FolderCombo.Location = new Point(70, 60);
			FolderCombo.Size = new Size(300, 20);
			// The root entry is added first, so index 0, selected below, means the root.
			FolderCombo.Items.Add(new FolderItem());
			AddFolders(Tree.Nodes);
			FolderCombo.SelectedIndex = 0;

			OkBtn.Text = "Add";
			OkBtn.Location = new Point(214, 96);
			// OK has no DialogResult of its own, so the form stays open until OnOk sets one after
			// the name passes.
			OkBtn.Click += new EventHandler(OnOk);
			CancelBtn.Text = "Cancel";
			CancelBtn.DialogResult = DialogResult.Cancel;
			CancelBtn.Location = new Point(295, 96);

			AcceptButton = OkBtn;
			CancelButton = CancelBtn;
			ClientSize = new Size(380, 130);
			Controls.AddRange(new Control[] { TitleLbl, TitleBox, URLLbl, FolderLbl, FolderCombo, OkBtn, CancelBtn });
			Font = new Font("Tahoma", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Add a Favorite";
			ResumeLayout(false);
		}

		/// <summary>
		/// Pre-order walk: a folder is listed before its subfolders, so the drop-down reads like
		/// the tree. A node that isn't a folder is skipped together with everything below it. Every
		/// Tag must be FavTreeNodeData, or the cast throws.
		/// </summary>
		private void AddFolders(TreeNodeCollection Nodes)
		{
			foreach (TreeNode Node in Nodes)
			{
				if (((FavTreeNodeData)Node.Tag).NodeType != FavNodeType.Folder)
					continue;
				FolderItem Item = new FolderItem();
				Item.Node = Node;
				FolderCombo.Items.Add(Item);
				AddFolders(Node.Nodes);
			}
		}

		private void OnOk(object sender, EventArgs e)
		{
			// A name made only of spaces is refused and the dialog stays open.
			if (TitleBox.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please enter a name for the page.", "Add a Favorite", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			TargetTitle = TitleBox.Text.Trim();
			TargetParent = ((FolderItem)FolderCombo.SelectedItem).Node;
			DialogResult = DialogResult.OK;
		}
	}
}
