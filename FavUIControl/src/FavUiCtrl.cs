/*
 * Hosts a favorites tree and an alerts list in one user control, and turns menu clicks, tree edits
 * and change events into calls on a tree synchronizer and a feeds watcher. OnLoad binds the
 * synchronizer to the tree, subscribes to its content, property and history events, attaches a
 * context menu to every node, and picks stand-alone or hosted mode from the parent's type. Each
 * edit that can change which pages are tracked ends in HandleContentPropChange, which rebuilds and
 * saves the shared SyntheticFeedsList from the tree and then reloads the watcher. Dialog-driven
 * property edits are bracketed by BeginChangeProperties and EndChangeProperties on the
 * synchronizer. A two-second timer shows the service state in a toolbar label and switches the
 * tree's refresh mode.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;

using FavCommonData;
using FavNativeCallsHelper;
using FavBush;
using FavDataSyncronizer;
using FavTree;
using GarbeZa;
using FavProperties;

namespace FavUIControl
{
	/// <summary>
	/// Summary description for FavUiCtrl.
	/// </summary>
	public class FavUiCtrl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Created by InitializeComponent; Dispose also uses it being non-null as the condition for
		/// disposing the synchronizer and the watcher.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Mirrors tree edits and raises ContentChanged, PropertiesChanged and HitoryChanged back
		/// into this control; its m_Tree is cast to FavTree for every ForceRefresh call.
		/// </summary>
		FavTreeDataSyncronizer m_FavoriteSyncronizer = new FavTreeDataSyncronizer();
		/// <summary>
		/// WatchTree is called only in stand-alone mode, but ReloadList, Pause, Resume and Dispose
		/// are called on it in both modes.
		/// </summary>
		FeedsWatcher	m_Watcher = new FeedsWatcher();
		/// <summary>
		/// Set once in OnLoad; OpenWebPage uses it to choose between starting a browser process and
		/// asking the host, and OnLoad uses it to decide on the Activate button and tree watching.
		/// </summary>
		bool			m_bRunStansAlone = false;

		//---------------------------------------------------------------------------

		public FavUiCtrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		//---------------------------------------------------------------------------

		protected override void Dispose( bool disposing )
		{
			// The synchronizer and watcher are released only on the managed-dispose path, together
			// with the designer container.
			if( disposing )
			{
				if ( components != null ) 
				{
					m_FavoriteSyncronizer.Dispose();
					m_Watcher.Dispose();
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		//---------------------------------------------------------------------------

		private void OnLoad(object sender, System.EventArgs e)
		{
			// At design time nothing is synchronized, subscribed or inspected, so the handler
			// leaves before touching the synchronizer or the parent.
			if ( this.DesignMode ) return;

			// The tree is filled first so that SetMenusLevel below has nodes to walk; the handlers
			// are attached after this call, so they do not receive anything raised during it.
			m_FavoriteSyncronizer.SyncronizeTree( FavoritesTree );
			m_FavoriteSyncronizer.ContentChanged += new FavTreeDataSyncronizer.ContentChangedHandler(OnContentChanged);
			m_FavoriteSyncronizer.PropertiesChanged += new FavTreeDataSyncronizer.PropertiesChangedHandler(OnPropertiesChanged);
			m_FavoriteSyncronizer.HitoryChanged += new FavTreeDataSyncronizer.HistoryChangedEventHandler(OnHistoryChanged);

			// Each static menu item gets a FavButtonTypes value in its Tag, the same way
			// CreateNodeMenu tags the items of per-page menus.
			LocalOpenToolStripMenuItem.Tag				= FavTree.FavTree.FavButtonTypes.Open;
			LocalShortcutPropertiesToolStripMenuItem.Tag= FavTree.FavTree.FavButtonTypes.Propertires;

			InternetShortcutOpenStripMenuItem.Tag		= FavTree.FavTree.FavButtonTypes.Open;
			InternetShortcutPropertiesToolStripMenuItem.Tag = FavTree.FavTree.FavButtonTypes.Propertires;

			// Gives every node already in the tree the context menu that matches its node type.
			SetMenusLevel(this.FavoritesTree.Nodes);
			FavoritesTree.NodeRenamed+=new FavTree.FavTree.RenameEventHandler(OnNodeRenamed);
			FavoritesTree.NodeMoved+=new FavTree.FavTree.MoveEventHandler(OnNodeMoved);
			AlertsListView.AlertClicked+=new AlertsList.AlertClickedHandler(OnAlertItemOpen);

			// The parent is dereferenced, so the control must have a parent by the time Load
			// fires; an exact match on the parent's full type name is the only test for
			// stand-alone mode.
			Type Prnt = this.Parent.GetType();
			if ( Prnt.FullName == "NorvevoStandAlone.NorvevoMainForm" )
			{
				//Is run as stand alone app
				m_bRunStansAlone = true;
			}

			if ( m_bRunStansAlone )
			{
				//Is run as stand alone app
				if ( FavBusher.IsTrial() )
				{
					ActivateButton.Visible = true;
				}
				else
				{
					ActivateButton.Visible = false;
				}
														
				// Only in stand-alone mode is the watcher attached to this tree and synchronizer.
				m_Watcher.WatchTree( FavoritesTree, m_FavoriteSyncronizer );
			}
			else
			{
				//Is run as IE bar
				ActivateButton.Visible = false;
			}

			// The status label starts hidden; OnRefreshTimer and PauseWatching are what show it.
			ServiceStatusLabel.Visible = false;
		}

		//---------------------------------------------------------------------------

		private void OnResize(object sender, System.EventArgs e)
		{
			// Only the tree's height changes, leaving 50 pixels of the client area free; e.g. a
			// 672-pixel client height gives a 622-pixel tree with its width unchanged.
			FavoritesTree.Size = new Size(FavoritesTree.Size.Width, ClientRectangle.Height-50);
		}

		//---------------------------------------------------------------------------

		private void SetMenusLevel(TreeNodeCollection Col)
		{
			// Depth-first: a node's own menu is set before its children are visited.
			foreach(TreeNode Node in Col)
			{
				SetNodeMenu(Node);
				SetMenusLevel(Node.Nodes);
			}
		}

		#region Controls Initialization

		/// <summary>
		/// Lets SetNodeMenu run itself on the UI thread when it is called from synchronizer events
		/// on another thread.
		/// </summary>
		private delegate void SetNodeMenuCallback(TreeNode FavNode);

		private void SetNodeMenu(TreeNode FavNode)
		{
			// Invoke blocks until the UI thread has run this same method for the same node; the
			// early return keeps the work from being done twice.
			if (this.InvokeRequired)
			{
				SetNodeMenuCallback dlg = new SetNodeMenuCallback(SetNodeMenu);
				this.Invoke(dlg, new object[] { FavNode });
				return;
			}

			// Precondition: every tree node carries a FavTreeNodeData in its Tag.
			FavTreeNodeData	Store = FavNode.Tag as FavTreeNodeData;
			switch( Store.NodeType )
			{
			case FavNodeType.Folder:
				// A root-level folder whose text is exactly "Links" gets a fresh menu with Create
				// Folder as its only item, so it offers no Rename or Delete; every other folder
				// shares FolderMenuStrip.
				if (FavNode.Parent==null && FavNode.Text == "Links")
				{
					ToolStripMenuItem	CreateFolderMenuItem = new ToolStripMenuItem("Create Folder", null, new EventHandler(OnCreateFolder));
					ContextMenuStrip	Menu = new ContextMenuStrip();

					Menu.Size = FolderMenuStrip.Size;
					Menu.Items.AddRange(new ToolStripItem[] { CreateFolderMenuItem });
					FavNode.ContextMenuStrip = Menu;
				}
				else
				{
					FavNode.ContextMenuStrip = FolderMenuStrip;
				}
				break;
			// Web pages get a menu built per node, because its items depend on that node's
			// AutoWatch flag.
			case FavNodeType.InternetShortcutHttp:
				FavNode.ContextMenuStrip = CreateNodeMenu(FavNode);
				break;
			// Local files, local folders and ftp shortcuts share one static menu; node types not
			// named in this switch keep whatever menu they already had.
			case FavNodeType.LocalShortcutFile:
			case FavNodeType.LocalShortcutFolder:
			case FavNodeType.InternetShortcutFpt:
				FavNode.ContextMenuStrip = LocalShortcutMenuStrip;
				break;
			}
		}

		//---------------------------------------------------------------------------

		private ContextMenuStrip CreateNodeMenu(TreeNode Node)
		{
			// Returns null when the node has no InternetShortcutData, and assigning that result
			// clears the node's context menu.
			FavTreeNodeData	Store = Node.Tag as FavTreeNodeData;
			InternetShortcutData	Inet = Store.SpecificData as InternetShortcutData;
			if ( null == Inet )
			{
				return null;
			}

			ToolStripMenuItem		OpenMenuItem		= new ToolStripMenuItem  ("Open", null, new EventHandler(OnOpenContent));
			ToolStripMenuItem		AutowatchMenuItem	= new ToolStripMenuItem("Automatically Track", null, new EventHandler(OnAutowatch));
			ToolStripMenuItem		DeautowatchMenuItem	= new ToolStripMenuItem("Stop Tracking", null, new EventHandler(OnStopAutowatch));
			ToolStripMenuItem		PropertiesMenuItem	= new ToolStripMenuItem("Edit Tracking Parameters", null, new EventHandler(OnProperties));
			ToolStripMenuItem		RenameMenuItem		= new ToolStripMenuItem("Rename", null, new EventHandler(OnRename));
			ToolStripMenuItem		DeleteMenuItem		= new ToolStripMenuItem("Delete", null, new EventHandler(OnDelete));
			ToolStripSeparator		SeparatorMenuItem	= new ToolStripSeparator();
			ToolStripMenuItem		CreateFolderMenuItem = new ToolStripMenuItem("Create Folder", null, new EventHandler(OnCreateFolder));
			ContextMenuStrip		Menu = null;

			OpenMenuItem.Tag		= FavTree.FavTree.FavButtonTypes.Open;
			AutowatchMenuItem.Tag	= FavTree.FavTree.FavButtonTypes.AutowatchPage;
			DeautowatchMenuItem.Tag = FavTree.FavTree.FavButtonTypes.DontAutowatchPage;
			Menu = new ContextMenuStrip();
			Menu.Size = InternetShortcutMenuStrip.Size;
			// Tracked pages offer Stop Tracking and Edit Tracking Parameters; untracked pages
			// offer Automatically Track instead, which opens the same parameters dialog.
			if ( Inet.AutoWatch )
			{
				Menu.Items.AddRange(new ToolStripItem[] { OpenMenuItem, DeautowatchMenuItem, PropertiesMenuItem, RenameMenuItem, DeleteMenuItem, SeparatorMenuItem, CreateFolderMenuItem });
			}
			else
			{
				Menu.Items.AddRange(new ToolStripItem[] { OpenMenuItem, AutowatchMenuItem, RenameMenuItem, DeleteMenuItem, SeparatorMenuItem, CreateFolderMenuItem });
			}
			// The tree's own OnItemMenuOpening runs each time this menu opens.
			Menu.Opening+=new System.ComponentModel.CancelEventHandler(FavoritesTree.OnItemMenuOpening);

			return Menu;
		}
		#endregion

		#region Favorites manipulation

		private void OnOpenContent(object sender, System.EventArgs e)
		{
			// Acts on the tree's selected node rather than on the menu's owner, so the node must
			// already be selected when its menu is used.
			FavTreeNodeData			Store = FavoritesTree.SelectedNode.Tag as FavTreeNodeData;
			switch( Store.NodeType )
			{
			case FavNodeType.LocalShortcutFile:
				{
					// FullPath joins the ancestor texts with the tree's path separator; e.g.
					// favorites root C:\Fav and node Tools\Editor give C:\Fav\Tools\Editor.lnk
					// with the default backslash separator.
					string PathToFile = SystemData.FavoritesPath 
										+ "\\" + FavoritesTree.SelectedNode.FullPath + ".lnk";
					NativeCallsHelper.ShellExecute( Handle, "open", PathToFile, null, null, NativeCallsHelper.SW_SHOWNORMAL );
				}

				break;
			case FavNodeType.InternetShortcutHttp:
			case FavNodeType.InternetShortcutFpt:
				OpenWebPage(Store.URL);
				break;
			case FavNodeType.LocalShortcutFolder:
				string PathToFolder = SystemData.FavoritesPath 
										+ "\\" + FavoritesTree.SelectedNode.FullPath + ".url";
				OpenWebPage(PathToFolder);
				break;
			}
		}

		//---------------------------------------------------------------------------

		private void OnAutowatch(object sender, System.EventArgs e)
		{
			FavTreeNodeData			Store = FavoritesTree.SelectedNode.Tag as FavTreeNodeData;
			// The shared list holds the URL and the redirected URL of every tracked page, so an
			// address that is already tracked, directly or through a redirect, is refused.
			if( SyntheticFeedsList.SyntheticFeeds.ContainsKey(Store.URL) )
			{
				MessageBox.Show("A page with the same address already has been added to autowatch. Possibly you have a duplicated favorites!",
								"What'sNewer Message", MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}

			//Shows the 'Properties' dialog
			InternetPageProp frm = new InternetPageProp(FavoritesTree.SelectedNode);
			// Puts the dialog 5 pixels right of this control: level with the node when it fits
			// above the bottom of the primary working area, else bottom-aligned with the node if
			// that leaves more than 5 pixels above it, else at y 5; e.g. node 900–918, dialog
			// height 300, working height 1040 gives y 618.
			Rectangle NodeBound = FavoritesTree.RectangleToScreen(FavoritesTree.SelectedNode.Bounds);
			Rectangle ControlBound = RectangleToScreen(this.ClientRectangle);
			if ( NodeBound.Top + frm.Height < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height )
			{
				//draw near to the selcted entry
				frm.Location = new Point( ControlBound.Right+5, NodeBound.Top );
			}
			else if( NodeBound.Bottom - frm.Height > 5 )
			{
				//Bottom screen limits
				frm.Location = new Point( ControlBound.Right+5, NodeBound.Bottom-frm.Height );
			}
			else
			{
				frm.Location = new Point( ControlBound.Right+5, 5 );
			}

			// The dialog and the updates after it are bracketed on the synchronizer; End runs
			// after both OK and Cancel.
			m_FavoriteSyncronizer.BeginChangeProperties();
			if ( DialogResult.OK == frm.ShowDialog() )
			{
				// On OK the feeds list and watcher are refreshed first, then the menu is rebuilt
				// to match the node's AutoWatch flag and the node's buttons are redrawn.
				HandleContentPropChange();

				FavoritesTree.SelectedNode.ContextMenuStrip = CreateNodeMenu(FavoritesTree.SelectedNode);
				FavoritesTree.ShowFavButtons(FavoritesTree.SelectedNode);
			}
			m_FavoriteSyncronizer.EndChangeProperties();
		}

		//---------------------------------------------------------------------------

		private void OnStopAutowatch(object sender, System.EventArgs e)
		{
			// Nothing changes unless the answer is Yes.
			if( DialogResult.Yes == MessageBox.Show("Do you want to stop automatically watch of selected page?", 
													"Confirm the change", MessageBoxButtons.YesNo, MessageBoxIcon.Information) )
			{
				m_FavoriteSyncronizer.BeginChangeProperties();

				FavTreeNodeData Store = FavoritesTree.SelectedNode.Tag as FavTreeNodeData;
				// Direct cast, so a node whose SpecificData is not InternetShortcutData throws
				// here instead of being skipped.
				InternetShortcutData Inet = (InternetShortcutData)Store.SpecificData;
				// FillSyntheticFeedsListLevel reads this in-memory flag, so the rebuild below
				// drops the page; Save stores it under the node's tree path.
				Inet.AutoWatch = false;
				Inet.Save(FavoritesTree.SelectedNode.FullPath);

				HandleContentPropChange();

				FavoritesTree.SelectedNode.ContextMenuStrip = CreateNodeMenu(FavoritesTree.SelectedNode);
				FavoritesTree.ShowFavButtons(FavoritesTree.SelectedNode);

				m_FavoriteSyncronizer.EndChangeProperties();
			}
		}

		//---------------------------------------------------------------------------

		private void OnProperties(object sender, System.EventArgs e)
		{
			// Local files open the shell properties sheet for their .lnk file, local folders and
			// ftp shortcuts for their .url file, and web pages open the tracking dialog placed as
			// in OnAutowatch.
			string ObjectPath;

			FavTreeNodeData			Store = FavoritesTree.SelectedNode.Tag as FavTreeNodeData;
			switch( Store.NodeType )
			{
			case FavNodeType.LocalShortcutFile:
				ObjectPath = SystemData.FavoritesPath 
										+ "\\" + FavoritesTree.SelectedNode.FullPath + ".lnk";
				NativeCallsHelper.ShellExecute( Handle, "properties", ObjectPath, null, null, NativeCallsHelper.SW_SHOWNORMAL );
				break;
			case FavNodeType.LocalShortcutFolder:
			case FavNodeType.InternetShortcutFpt:
				ObjectPath = SystemData.FavoritesPath 
									+ "\\" + FavoritesTree.SelectedNode.FullPath + ".url";
				NativeCallsHelper.ShellExecute( Handle, "properties", ObjectPath, null, null, NativeCallsHelper.SW_SHOWNORMAL );
				break;
			case FavNodeType.InternetShortcutHttp:
				{
					//Shows the 'Properties' dialog
					InternetPageProp frm = new InternetPageProp(FavoritesTree.SelectedNode);
					Rectangle NodeBound = FavoritesTree.RectangleToScreen(FavoritesTree.SelectedNode.Bounds);
					Rectangle ControlBound = RectangleToScreen(this.ClientRectangle);
					if ( NodeBound.Top + frm.Height < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height )
					{
						//draw near to the selcted entry
						frm.Location = new Point( ControlBound.Right+5, NodeBound.Top );
					}
					else if( NodeBound.Bottom - frm.Height > 5 )
					{
						//Bottom screen limits
						frm.Location = new Point( ControlBound.Right+5, NodeBound.Bottom-frm.Height );
					}
					else
					{
						frm.Location = new Point( ControlBound.Right+5, 5 );
					}

					m_FavoriteSyncronizer.BeginChangeProperties();
					if ( DialogResult.OK == frm.ShowDialog() )
					{
						HandleContentPropChange();

						FavoritesTree.SelectedNode.ContextMenuStrip = CreateNodeMenu(FavoritesTree.SelectedNode);
						FavoritesTree.ShowFavButtons(FavoritesTree.SelectedNode);
					}
					m_FavoriteSyncronizer.EndChangeProperties();
				}
				break;
			}
		}

		//---------------------------------------------------------------------------

		private void OnRename(object sender, System.EventArgs e)
		{
			// The finished rename reaches the synchronizer through the tree's NodeRenamed event,
			// which OnNodeRenamed handles.
			FavoritesTree.BeginRenameNode(FavoritesTree.SelectedNode);
		}

		//---------------------------------------------------------------------------

		private void OnNodeRenamed(object sender, FavTree.FavTree.FavTreeEventArgs e)
		{
			// The synchronizer is told first, then the feeds list is rebuilt, because each feed
			// entry stores the node's FullPath and a rename changes it.
			m_FavoriteSyncronizer.NodeRenamed(e.Node, e.NewText);
			HandleContentPropChange();
		}

		//---------------------------------------------------------------------------

		private void OnDelete(object sender, System.EventArgs e)
		{
			TreeNode Node = FavoritesTree.SelectedNode;
			FavTreeNodeData Store = FavoritesTree.SelectedNode.Tag as FavTreeNodeData;

			string WarningText = "Are you sure want to send '" + Node.Text + "' to Recycle Bin?";
			// Deleting a folder warns that everything inside it goes too.
			if ( Store.NodeType == FavNodeType.Folder )
			{
				WarningText = "Are you sure want to send '" + Node.Text + "' and all its content to Recycle Bin?";
			}

			if ( DialogResult.OK == MessageBox.Show(WarningText, 
													"Confirm delete", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) )
			{
				// The parent is read before removal because a detached node's Parent is null, and
				// NodeRemoved needs the old parent.
				TreeNode ParentNode = Node.Parent;
				// Root-level nodes live in the tree's own Nodes collection, not in a parent's.
				if ( ParentNode == null )
				{
					this.FavoritesTree.Nodes.Remove(Node);
				}
				else
				{
					ParentNode.Nodes.Remove(Node);
				}
						
				m_FavoriteSyncronizer.NodeRemoved(Node, ParentNode);

				//update subscribed pages array for exmple:
				HandleContentPropChange();
			}
		}

		//---------------------------------------------------------------------------

		private void OnNodeMoved(object sender, FavTree.FavTree.FavTreeEventArgs e)
		{
			// A move changes FullPath just as a rename does, so the feeds list is rebuilt after
			// the synchronizer has been told.
			m_FavoriteSyncronizer.NodeMoved(e.Node, e.OldParent, e.NewParent);
			HandleContentPropChange();
		}

		#endregion
	
		#region Open URL and folder creation

		private void OpenWebPage(string Address)
		{
			// Stand-alone mode starts a new browser process with the address as its argument;
			// hosted mode requires the parent to implement IInIEOpener.
			if( m_bRunStansAlone )
			{
				System.Diagnostics.Process.Start("iexplore.exe", Address );
			}
			else
			{
				IInIEOpener	Controller = this.Parent as IInIEOpener;

				// Ctrl alone opens a new tab; no modifier, or Ctrl together with another modifier,
				// uses the current tab.
				if ( Control.ModifierKeys == Keys.Control )
				{
					Controller.RunInNewTab( Address );
				}
				else
				{
					Controller.RunInCurrentTab( Address );
				}
			}
		}

		//---------------------------------------------------------------------------

		private void OnCreateFolder(object sender, System.EventArgs e)
		{
			// The directory is created inside the selected folder, else in the selected item's
			// parent folder, else in the favorites root; e.g. selecting page Tools\Editor gives
			// <root>\Tools\New folder.
			string PathToFavDir = SystemData.FavoritesPath;
			FavTreeNodeData	Store = FavoritesTree.SelectedNode.Tag as FavTreeNodeData;
			if ( Store.NodeType == FavNodeType.Folder )
			{
				PathToFavDir = PathToFavDir + "\\" + FavoritesTree.SelectedNode.FullPath;
			}
			else if ( FavoritesTree.SelectedNode.Parent != null )
			{
				PathToFavDir = PathToFavDir + "\\" + FavoritesTree.SelectedNode.Parent.FullPath;
			}

			PathToFavDir += "\\New folder";

			// Any failure is swallowed, and the tree is not touched here; CreateDirectory does
			// nothing when the directory already exists.
			try
			{
				Directory.CreateDirectory(PathToFavDir);
			}
			catch( System.Exception )
			{
			}
		}
		#endregion

		private void OnAlertItemOpen(object sender, AlertClickedEventArgs e)
		{
			// Opens the clicked alert's node URL through the same path as Open in the tree.
			FavTreeNodeData NodeData = e.Node.Tag as FavTreeNodeData;
			OpenWebPage(NodeData.URL);
		}

		/// <summary>
		/// A content change can change a node's type, so the node's menu is rebuilt; events with no
		/// node are ignored.
		/// </summary>
		private void OnContentChanged(object sender, FavTreeDataSyncronizer.ItemSyncronizationEvent e)
		{
			//Node Type changed, so that node should be changed
			if (e.Node != null)
			{
				SetNodeMenu(e.Node);
			}
		}

		//---------------------------------------------------------------------------

		private void OnPropertiesChanged(object sender, FavTreeDataSyncronizer.ItemSyncronizationEvent e)
		{
			// Unlike a content change, a property change rebuilds the feeds list even when the
			// event carries no node.
			if (e.Node != null)
			{
				SetNodeMenu(e.Node);
			}

			HandleContentPropChange();
		}

		/// <summary>
		/// The list is rebuilt and saved before the watcher reloads, so the reload comes after the
		/// new list is in place.
		/// </summary>
		private void HandleContentPropChange()
		{
			PublishSyntheticFeedsList();
			m_Watcher.ReloadList();
		}

		//---------------------------------------------------------------------------

		private void PublishSyntheticFeedsList()
		{
			// Clearing first and refilling from the whole tree means removed, renamed or untracked
			// pages do not stay behind.
			SyntheticFeedsList.SyntheticFeeds.Clear();

			foreach(TreeNode FavNode in FavoritesTree.Nodes)
			{
				FillSyntheticFeedsListLevel( FavNode );
			}

			SyntheticFeedsList.Save();
		}

		//---------------------------------------------------------------------------

		private void FillSyntheticFeedsListLevel(TreeNode Node)
		{
			FavTreeNodeData	Store = Node.Tag as FavTreeNodeData;
			// A tracked page adds its URL and, when set, its redirected URL, both mapped to the
			// same tree path; e.g. a tracked page at News\Daily with a redirect yields two entries
			// that both point to News\Daily.
			if ( Store.NodeType == FavNodeType.InternetShortcutHttp )
			{
				InternetShortcutData Inet = Store.SpecificData as InternetShortcutData;
				if ( Inet.AutoWatch )
				{
					SyntheticFeedsList.AddFeed( Store.URL, Node.FullPath );
					if ( Inet.RedirectedURL != "" )
					{
						SyntheticFeedsList.AddFeed( Inet.RedirectedURL, Node.FullPath );
					}
				}
			}
		
			// Recursion goes only through folders; only web pages contribute entries.
			if ( Store.NodeType == FavNodeType.Folder )
			{
				foreach(TreeNode FavNode in Node.Nodes)
				{
					FillSyntheticFeedsListLevel( FavNode );
				}
			}
		}

		//---------------------------------------------------------------------------

		delegate void OnHistoryChangedCallback();
		private void OnHistoryChanged()
		{
			// History events can arrive off the UI thread; Invoke reruns this method on the alerts
			// list's thread and waits for it.
			if(this.AlertsListView.InvokeRequired) 
			{ 
				OnHistoryChangedCallback dlg = new OnHistoryChangedCallback(OnHistoryChanged); 
				this.AlertsListView.Invoke(dlg);
			} 
			else
			{
				// Visited pages lose their alerts first, then the list is refilled, all inside a
				// property-change bracket because ClearAlertsLevel saves nodes.
				m_FavoriteSyncronizer.BeginChangeProperties();
				foreach(TreeNode FavNode in FavoritesTree.Nodes)
				{
					ClearAlertsLevel( FavNode );
				}

				AlertsListView.FillItems(FavoritesTree);
				m_FavoriteSyncronizer.EndChangeProperties();
			}
		}

		//---------------------------------------------------------------------------

		private void ClearAlertsLevel(TreeNode Node)
		{
			FavTreeNodeData	Store = Node.Tag as FavTreeNodeData;
			if ( Store.NodeType == FavNodeType.InternetShortcutHttp )
			{
				InternetShortcutData Inet = Store.SpecificData as InternetShortcutData;
				if ( Inet.Alerted )
				{
					// NeverTime is the fallback when a URL has no history entry, so an
					// unvisited address cannot clear an alert unless the alert time is even
					// earlier.
					DateTime MainTimestamp = InternetShortcutData.NeverTime;
					// HistoryList is keyed by address, and its entries are cast to VisitData for
					// their last visit time.
					if ( HistoryData.HistoryList.Contains(Store.URL) )
					{
						HistoryData.VisitData PreSaveData = HistoryData.HistoryList[Store.URL] as HistoryData.VisitData;
						MainTimestamp = PreSaveData.VisitDateTime;
					}

					DateTime AltTimestamp = InternetShortcutData.NeverTime;
					if ( Inet.RedirectedURL != "" && HistoryData.HistoryList.Contains(Inet.RedirectedURL) )
					{
						HistoryData.VisitData PreSaveData = HistoryData.HistoryList[Inet.RedirectedURL] as HistoryData.VisitData;
						AltTimestamp = PreSaveData.VisitDateTime;
					}

					// The later of the two visits counts; e.g. alerted at 10:00, main URL visited
					// at 09:00, redirect visited at 10:05 gives 10:05, which is after 10:00, so
					// the alert is cleared and the node saved.
					DateTime EffectiveTime = MainTimestamp;
					if (AltTimestamp > MainTimestamp)
					{
						EffectiveTime = AltTimestamp;
					}
			
					if ( EffectiveTime > Inet.AlertedAt )
					{
						Inet.Alerted = false;

						Inet.Save(Node.FullPath);
					}
				}
			}


			// Only folders are descended into.
			if ( Store.NodeType == FavNodeType.Folder )
			{
				foreach(TreeNode FavNode in Node.Nodes)
				{
					ClearAlertsLevel( FavNode );
				}
			}
		}

		//---------------------------------------------------------------------------

		public void OnFavoritesView(object sender, System.EventArgs e)
		{
			// The two views share the same area; only one is visible, and its toolbar button is
			// the checked one.
			FavoritesTbbtn.Checked = true;
			HotListTbbtn.Checked = false;
			FavoritesTree.Visible = true;
			AlertsListView.Visible  = false;
		}

		//---------------------------------------------------------------------------

		public void OnAlerts(object sender, System.EventArgs e)
		{
			FavoritesTbbtn.Checked = false;
			HotListTbbtn.Checked = true;
			FavoritesTree.Visible = false;
			AlertsListView.Visible = true;
			// The alerts list is refilled from the tree each time this view is shown.
			AlertsListView.FillItems(FavoritesTree);
		}

		//---------------------------------------------------------------------------

		[DllImport("hhctrl.ocx", EntryPoint="HtmlHelpW", CharSet=CharSet.Unicode)]
		protected static extern int HtmlHelp(int caller, string file, uint command, uint data);

		private void OnHelp(object sender, System.EventArgs e)
		{
			// The help topic follows whichever view is currently visible.
			if( AlertsListView.Visible )
			{
				HtmlHelp(0, SystemData.HelpPath + "::/AlertsView.htm>ContextWindow", 0,0);
			}
			else
			{
				HtmlHelp(0, SystemData.HelpPath + "::/FavoritesView.htm>ContextWindow", 0,0);
			}
		}

		//---------------------------------------------------------------------------

		#region Autowatch current page from IE button

		public void AutowatchThisPage(string PageTitle, string PageURL)
		{
			string[] protocolsplit = PageURL.Split(new Char[] {'/'});
			if ( protocolsplit[0].ToLower() != "http:" )
			{
				MessageBox.Show("This kind of page cannot be automatically watched!",
								"Error", MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}

			// An address already in the feeds list, directly or as a redirect, is refused.
			if( SyntheticFeedsList.SyntheticFeeds.ContainsKey(PageURL) )
			{
				MessageBox.Show("A page with the same address already exists in your favorites and has been added to autowatch!",
								"What'sNewer Message", MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}

			// An untracked web-page node with exactly this URL anywhere in the tree is reused,
			// after confirmation, instead of a new favorite being created.
			TreeNode PossibleNode = LookForExistingNodeByAddress(FavoritesTree.Nodes, PageURL);
			if (PossibleNode != null)
			{
				string YouAwareText = "A page with the same address already exists in your favorites root. Autowatch it?";
				if ( PossibleNode.Parent != null )
				{
					YouAwareText = "A page with the same address already exists in your favorites folder '" 
									+ PossibleNode.Parent.FullPath + "'. Autowatch it?";
				}

				if( System.Windows.Forms.MessageBox.Show(YouAwareText,
									"What'sNewer Message", MessageBoxButtons.YesNo, MessageBoxIcon.Information) != DialogResult.Yes )
				{
				    return;
				}

				PossibleNode.EnsureVisible();
				FavoritesTree.SelectedNode = PossibleNode;
				AutowatchSpecificPage( PossibleNode );

				return;
			}


			// Every character that is invalid in a file name is removed from the suggested name;
			// e.g. "A/B: news" becomes "AB news".
			char[] invalidchars = Path.GetInvalidFileNameChars();
			foreach( char ch in invalidchars )
			{
				string invalidstring = new String(ch, 1);
				PageTitle = PageTitle.Replace(invalidstring, "");
			}

			AddToFavoriteDlg dlg = new AddToFavoriteDlg(PageTitle, PageURL, FavoritesTree);
			if (DialogResult.OK != dlg.ShowDialog())
			{
				return;
			}

			// With no chosen parent folder the favorite goes to the root of the tree.
			TreeNodeCollection Collection = FavoritesTree.Nodes;
			if ( null != dlg.TargetParent )
			{
				Collection = dlg.TargetParent.Nodes;
			}

			// Names are compared only against direct children of the chosen folder; on overwrite
			// the existing node takes the new URL and the synchronizer is told through
			// NodeChanged.
			TreeNode ExistingNode = LookForExistingNode(Collection, dlg.TargetTitle);
			if ( null != ExistingNode )
			{
				if( System.Windows.Forms.MessageBox.Show("A page with this name already exists in the choosen Favorites folder. Overwrite it?",
					"Add a Favorite", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes )
				{
				    return;
				}

				ExistingNode.EnsureVisible();
				FavoritesTree.SelectedNode = ExistingNode;
				FavTreeNodeData NodeStore = ExistingNode.Tag as FavTreeNodeData;
				NodeStore.URL = PageURL;
				m_FavoriteSyncronizer.NodeChanged( ExistingNode, PageURL );
			}
			else
			{
				// A new node is always an http page; e.g. in a folder with 3 children it gets
				// Order 4.
				ExistingNode = new TreeNode( dlg.TargetTitle );
				FavTreeNodeData NodeStore = new FavTreeNodeData();
				NodeStore.NodeType = FavNodeType.InternetShortcutHttp;
				NodeStore.URL = PageURL;
				NodeStore.Order = Collection.Count + 1;
				ExistingNode.Tag = NodeStore;
				// The node joins the tree before Load because FullPath is only available for a
				// node that belongs to a TreeView.
				Collection.Add( ExistingNode );

				NodeStore.SpecificData = new InternetShortcutData();
				((InternetShortcutData)NodeStore.SpecificData).Load( ExistingNode.FullPath );
				SetNodeMenu(ExistingNode);

				// NodeAdded comes only after the data is loaded and the menu set.
				m_FavoriteSyncronizer.NodeAdded(ExistingNode);
			}

			// New and overwritten nodes both go on to the tracking dialog.
			AutowatchSpecificPage( ExistingNode );
		}

		//---------------------------------------------------------------------------

		private TreeNode LookForExistingNode(TreeNodeCollection ParentCol, string PageTitle)
		{
			// Exact, case-sensitive match on the direct children only; the first match wins.
			foreach( TreeNode FavNode in ParentCol )
			{
				if(FavNode.Text == PageTitle)
				{
					return FavNode;
				}
			}

			return null;
		}

		//---------------------------------------------------------------------------

		private TreeNode LookForExistingNodeByAddress(TreeNodeCollection ParentCol, string PageAddress)
		{
			// Depth-first in tree order; only http pages match and only folders are searched into,
			// and the first match found is returned.
			foreach( TreeNode FavNode in ParentCol )
			{
				FavTreeNodeData NodeStore = FavNode.Tag as FavTreeNodeData;
				if ( NodeStore.NodeType == FavNodeType.InternetShortcutHttp 
					 && NodeStore.URL == PageAddress )
				{
					return FavNode;
				}

				if( NodeStore.NodeType == FavNodeType.Folder )
				{
					TreeNode InternalNode = LookForExistingNodeByAddress(FavNode.Nodes, PageAddress);
					if ( null != InternalNode )
					{
						return InternalNode;
					}
				}
			}
			return null;
		}

		//---------------------------------------------------------------------------

		private void AutowatchSpecificPage(TreeNode Node)
		{
			//Shows the 'Properties' dialog
			InternetPageProp frm = new InternetPageProp(Node);
			System.Drawing.Rectangle NodeBound = FavoritesTree.RectangleToScreen(Node.Bounds);
			System.Drawing.Rectangle ControlBound = RectangleToScreen(this.ClientRectangle);
			if ( NodeBound.Top + frm.Height < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height )
			{
				//draw near to the selcted entry
				frm.Location = new System.Drawing.Point( ControlBound.Right+5, NodeBound.Top );
			}
			else if( NodeBound.Bottom - frm.Height > 5 )
			{
				//Bottom screen limits
				frm.Location = new System.Drawing.Point( ControlBound.Right+5, NodeBound.Bottom-frm.Height );
			}
			else
			{
				frm.Location = new System.Drawing.Point( ControlBound.Right+5, 5 );
			}

			// The same bracket as in OnAutowatch, applied to the node passed in rather than the
			// selected one.
			m_FavoriteSyncronizer.BeginChangeProperties();
			if ( DialogResult.OK == frm.ShowDialog() )
			{
				HandleContentPropChange();

				// The menu is rebuilt for the node passed in, which may not be the selected node.
				Node.ContextMenuStrip = CreateNodeMenu(Node);

				FavoritesTree.ShowFavButtons(Node);
			}
			m_FavoriteSyncronizer.EndChangeProperties();
		}
		#endregion

		public void PauseWatching()
		{
			// Shows the label and turns the tree's refresh off; the next timer tick sets both
			// again from the service state.
			m_Watcher.Pause();
			ServiceStatusLabel.Visible = true;

			((FavTree.FavTree)m_FavoriteSyncronizer.m_Tree).ForceRefresh(false);
		}
		
		public void ResumeWatching()
		{
			// Hides the label and turns refresh back on, again until the next timer tick.
			m_Watcher.Resume();
			ServiceStatusLabel.Visible = false;

			((FavTree.FavTree)m_FavoriteSyncronizer.m_Tree).ForceRefresh(true);
		}

		/// <summary>
		/// True as soon as any tracked web page anywhere in the tree reports WasChanged; false for
		/// an empty tree.
		/// </summary>
		public bool CheckForNews()
		{
			return CheckForNewsLevel(this.FavoritesTree.Nodes);
		}

		//---------------------------------------------------------------------------

		private bool CheckForNewsLevel(TreeNodeCollection Coll)
		{
			foreach( TreeNode Node in Coll )
			{
				FavTreeNodeData Store = Node.Tag as FavTreeNodeData;
				switch( Store.NodeType )
				{
					case FavNodeType.Folder:
						if ( CheckForNewsLevel(Node.Nodes) )
						{
							return true;
						}
						break;
					case FavNodeType.InternetShortcutHttp:
						{
							InternetShortcutData Inet = Store.SpecificData as InternetShortcutData;
							if ( null == Inet )
							{
								// A page without shortcut data has no news; the scan goes on
								// with the next node.
								break;
							}

							// Pages that are not tracked never count, even when changed.
							if ( Inet.AutoWatch && Store.WasChanged() )
							{
								return true;
							}
						}
						break;
				}
			}
			return false;
		}

		//---------------------------------------------------------------------------

		private void OnRefreshTimer(object sender, System.EventArgs e)
		{
			// Runs on each 2000 ms tick; at design time it does nothing.
			if ( this.DesignMode ) return;

			// Active service: label hidden and refresh on; otherwise the label shows paused or
			// stopped and refresh is off.
			if( SystemData.IsServiceActive() )
			{
				ServiceStatusLabel.Visible = false;
				((FavTree.FavTree)m_FavoriteSyncronizer.m_Tree).ForceRefresh(true);
			}
			else
			{
				if( SystemData.IsServicePaused() )
				{
					ServiceStatusLabel.Text = "Service paused";
					ServiceStatusLabel.ToolTipText = "To resume What'sNewer service right click on\r\nits notification icon and press 'Resume' option\r\nin the context menu.";
				}
				else
				{
					ServiceStatusLabel.Text = "Service stopped";
					ServiceStatusLabel.ToolTipText = "To run What'sNewer service double click on\r\n'What'sNewer Service' icon on your desktop.";
				}
				ServiceStatusLabel.Visible = true;

				((FavTree.FavTree)m_FavoriteSyncronizer.m_Tree).ForceRefresh(false);
			}
	    }

		private void OnActivate(object sender, System.EventArgs e)
		{
			// The button hides only when Activate reports success.
			if ( FavBusher.Activate() )
			{
				ActivateButton.Visible = false;
			}
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{ 
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FavUiCtrl));
			this.FolderMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.createFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.InternetShortcutMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.InternetShortcutOpenStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renameToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.InternetShortcutPropertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.createFolderToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.autowatchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.stopAutowatchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.LocalShortcutMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.LocalOpenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renameToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.LocalShortcutPropertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.createFolderToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.FavoritesTbbtn = new System.Windows.Forms.ToolStripButton();
			this.HotListTbbtn = new System.Windows.Forms.ToolStripButton();
			this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
			this.ServiceStatusLabel = new System.Windows.Forms.ToolStripLabel();
			this.ActivateButton = new System.Windows.Forms.ToolStripButton();
			this.FavoritesTree = new FavTree.FavTree();
			this.AlertsListView = new FavTree.AlertsList();
			this.RefreshTimer = new System.Windows.Forms.Timer(this.components);
			this.FolderMenuStrip.SuspendLayout();
			this.InternetShortcutMenuStrip.SuspendLayout();
			this.LocalShortcutMenuStrip.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// FolderMenuStrip
			// 
			this.FolderMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.toolStripSeparator1,
            this.createFolderToolStripMenuItem});
			this.FolderMenuStrip.Name = "FolderMenuStrip";
			this.FolderMenuStrip.Size = new System.Drawing.Size(141, 76);
			// 
			// renameToolStripMenuItem
			// 
			this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
			this.renameToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
			this.renameToolStripMenuItem.Text = "Rename";
			this.renameToolStripMenuItem.Click += new System.EventHandler(this.OnRename);
			// 
			// deleteToolStripMenuItem
			// 
			this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			this.deleteToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
			this.deleteToolStripMenuItem.Text = "Delete";
			this.deleteToolStripMenuItem.Click += new System.EventHandler(this.OnDelete);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(137, 6);
			// 
			// createFolderToolStripMenuItem
			// 
			this.createFolderToolStripMenuItem.Name = "createFolderToolStripMenuItem";
			this.createFolderToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
			this.createFolderToolStripMenuItem.Text = "Create Folder";
			this.createFolderToolStripMenuItem.Click += new System.EventHandler(this.OnCreateFolder);
			// 
			// InternetShortcutMenuStrip
			// 
			this.InternetShortcutMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.InternetShortcutOpenStripMenuItem,
            this.renameToolStripMenuItem1,
            this.deleteToolStripMenuItem1,
            this.InternetShortcutPropertiesToolStripMenuItem,
            this.toolStripSeparator2,
            this.createFolderToolStripMenuItem1,
            this.autowatchToolStripMenuItem,
            this.stopAutowatchToolStripMenuItem});
			this.InternetShortcutMenuStrip.Name = "ItemMenuStrip";
			this.InternetShortcutMenuStrip.Size = new System.Drawing.Size(206, 164);
			// 
			// InternetShortcutOpenStripMenuItem
			// 
			this.InternetShortcutOpenStripMenuItem.Name = "InternetShortcutOpenStripMenuItem";
			this.InternetShortcutOpenStripMenuItem.Size = new System.Drawing.Size(205, 22);
			this.InternetShortcutOpenStripMenuItem.Tag = "";
			this.InternetShortcutOpenStripMenuItem.Text = "Open";
			this.InternetShortcutOpenStripMenuItem.Click += new System.EventHandler(this.OnOpenContent);
			// 
			// renameToolStripMenuItem1
			// 
			this.renameToolStripMenuItem1.Name = "renameToolStripMenuItem1";
			this.renameToolStripMenuItem1.Size = new System.Drawing.Size(205, 22);
			this.renameToolStripMenuItem1.Text = "Rename";
			this.renameToolStripMenuItem1.Click += new System.EventHandler(this.OnRename);
			// 
			// deleteToolStripMenuItem1
			// 
			this.deleteToolStripMenuItem1.Name = "deleteToolStripMenuItem1";
			this.deleteToolStripMenuItem1.Size = new System.Drawing.Size(205, 22);
			this.deleteToolStripMenuItem1.Text = "Delete";
			this.deleteToolStripMenuItem1.Click += new System.EventHandler(this.OnDelete);
			// 
			// InternetShortcutPropertiesToolStripMenuItem
			// 
			this.InternetShortcutPropertiesToolStripMenuItem.Name = "InternetShortcutPropertiesToolStripMenuItem";
			this.InternetShortcutPropertiesToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
			this.InternetShortcutPropertiesToolStripMenuItem.Tag = "";
			this.InternetShortcutPropertiesToolStripMenuItem.Text = "Edit Autowatch Parameters";
			this.InternetShortcutPropertiesToolStripMenuItem.Click += new System.EventHandler(this.OnProperties);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(202, 6);
			// 
			// createFolderToolStripMenuItem1
			// 
			this.createFolderToolStripMenuItem1.Name = "createFolderToolStripMenuItem1";
			this.createFolderToolStripMenuItem1.Size = new System.Drawing.Size(205, 22);
			this.createFolderToolStripMenuItem1.Text = "Create Folder";
			this.createFolderToolStripMenuItem1.Click += new System.EventHandler(this.OnCreateFolder);
			// 
			// autowatchToolStripMenuItem
			// 
			this.autowatchToolStripMenuItem.Name = "autowatchToolStripMenuItem";
			this.autowatchToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
			this.autowatchToolStripMenuItem.Text = "Autowatch";
			this.autowatchToolStripMenuItem.Click += new System.EventHandler(this.OnAutowatch);
			// 
			// stopAutowatchToolStripMenuItem
			// 
			this.stopAutowatchToolStripMenuItem.Name = "stopAutowatchToolStripMenuItem";
			this.stopAutowatchToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
			this.stopAutowatchToolStripMenuItem.Text = "Stop Autowatch";
			this.stopAutowatchToolStripMenuItem.Click += new System.EventHandler(this.OnStopAutowatch);
			// 
			// LocalShortcutMenuStrip
			// 
			this.LocalShortcutMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.LocalOpenToolStripMenuItem,
            this.renameToolStripMenuItem2,
            this.deleteToolStripMenuItem2,
            this.LocalShortcutPropertiesToolStripMenuItem,
            this.toolStripSeparator3,
            this.createFolderToolStripMenuItem2});
			this.LocalShortcutMenuStrip.Name = "LocalShortcutMenuStrip";
			this.LocalShortcutMenuStrip.Size = new System.Drawing.Size(141, 120);
			// 
			// LocalOpenToolStripMenuItem
			// 
			this.LocalOpenToolStripMenuItem.Name = "LocalOpenToolStripMenuItem";
			this.LocalOpenToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
			this.LocalOpenToolStripMenuItem.Text = "Open";
			this.LocalOpenToolStripMenuItem.Click += new System.EventHandler(this.OnOpenContent);
			// 
			// renameToolStripMenuItem2
			// 
			this.renameToolStripMenuItem2.Name = "renameToolStripMenuItem2";
			this.renameToolStripMenuItem2.Size = new System.Drawing.Size(140, 22);
			this.renameToolStripMenuItem2.Text = "Rename";
			this.renameToolStripMenuItem2.Click += new System.EventHandler(this.OnRename);
			// 
			// deleteToolStripMenuItem2
			// 
			this.deleteToolStripMenuItem2.Name = "deleteToolStripMenuItem2";
			this.deleteToolStripMenuItem2.Size = new System.Drawing.Size(140, 22);
			this.deleteToolStripMenuItem2.Text = "Delete";
			this.deleteToolStripMenuItem2.Click += new System.EventHandler(this.OnDelete);
			// 
			// LocalShortcutPropertiesToolStripMenuItem
			// 
			this.LocalShortcutPropertiesToolStripMenuItem.Name = "LocalShortcutPropertiesToolStripMenuItem";
			this.LocalShortcutPropertiesToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
			this.LocalShortcutPropertiesToolStripMenuItem.Text = "Properties";
			this.LocalShortcutPropertiesToolStripMenuItem.Click += new System.EventHandler(this.OnProperties);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(137, 6);
			// 
			// createFolderToolStripMenuItem2
			// 
			this.createFolderToolStripMenuItem2.Name = "createFolderToolStripMenuItem2";
			this.createFolderToolStripMenuItem2.Size = new System.Drawing.Size(140, 22);
			this.createFolderToolStripMenuItem2.Text = "Create Folder";
			this.createFolderToolStripMenuItem2.Click += new System.EventHandler(this.OnCreateFolder);
			// 
			// toolStrip1
			// 
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FavoritesTbbtn,
            this.HotListTbbtn,
            this.toolStripButton1,
            this.ServiceStatusLabel,
            this.ActivateButton});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
			this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.toolStrip1.Size = new System.Drawing.Size(316, 25);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// FavoritesTbbtn
			// 
			this.FavoritesTbbtn.Checked = true;
			this.FavoritesTbbtn.CheckState = System.Windows.Forms.CheckState.Checked;
			this.FavoritesTbbtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.FavoritesTbbtn.Image = ((System.Drawing.Image)(resources.GetObject("FavoritesTbbtn.Image")));
			this.FavoritesTbbtn.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.FavoritesTbbtn.Name = "FavoritesTbbtn";
			this.FavoritesTbbtn.Size = new System.Drawing.Size(23, 22);
			this.FavoritesTbbtn.Text = "Favorites View";
			this.FavoritesTbbtn.ToolTipText = "Favorites";
			this.FavoritesTbbtn.Click += new System.EventHandler(this.OnFavoritesView);
			// 
			// HotListTbbtn
			// 
			this.HotListTbbtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.HotListTbbtn.Image = ((System.Drawing.Image)(resources.GetObject("HotListTbbtn.Image")));
			this.HotListTbbtn.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.HotListTbbtn.Name = "HotListTbbtn";
			this.HotListTbbtn.Size = new System.Drawing.Size(23, 22);
			this.HotListTbbtn.Text = "Hot List";
			this.HotListTbbtn.ToolTipText = "Alerts";
			this.HotListTbbtn.Click += new System.EventHandler(this.OnAlerts);
			// 
			// toolStripButton1
			// 
			this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButton1.Image = global::FavUIControl.Properties.Resources.help;
			this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButton1.Name = "toolStripButton1";
			this.toolStripButton1.Size = new System.Drawing.Size(23, 22);
			this.toolStripButton1.Text = "Help";
			this.toolStripButton1.Click += new System.EventHandler(this.OnHelp);
			// 
			// ServiceStatusLabel
			// 
			this.ServiceStatusLabel.AutoToolTip = true;
			this.ServiceStatusLabel.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
			this.ServiceStatusLabel.Name = "ServiceStatusLabel";
			this.ServiceStatusLabel.Size = new System.Drawing.Size(102, 22);
			this.ServiceStatusLabel.Text = "   Service Paused";
			this.ServiceStatusLabel.ToolTipText = "To resume What\'sNewer service right click its on notification icon and press \"re" +
    "sume\"";
			// 
			// ActivateButton
			// 
			this.ActivateButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.ActivateButton.BackColor = System.Drawing.Color.Transparent;
			this.ActivateButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.ActivateButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.ActivateButton.ForeColor = System.Drawing.Color.Red;
			this.ActivateButton.Image = ((System.Drawing.Image)(resources.GetObject("ActivateButton.Image")));
			this.ActivateButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ActivateButton.Name = "ActivateButton";
			this.ActivateButton.Size = new System.Drawing.Size(85, 22);
			this.ActivateButton.Text = "Activate Now";
			this.ActivateButton.ToolTipText = "Activate What\'sNewer Now";
			this.ActivateButton.Click += new System.EventHandler(this.OnActivate);
			// 
			// FavoritesTree
			// 
			this.FavoritesTree.AllowDrop = true;
			this.FavoritesTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.FavoritesTree.DragDropEnabled = true;
			this.FavoritesTree.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
			this.FavoritesTree.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
			this.FavoritesTree.FullRowSelect = true;
			this.FavoritesTree.ImageIndex = 0;
			this.FavoritesTree.ItemHeight = 18;
			this.FavoritesTree.Location = new System.Drawing.Point(0, 25);
			this.FavoritesTree.Name = "FavoritesTree";
			this.FavoritesTree.SelectedImageIndex = 0;
			this.FavoritesTree.ShowLines = false;
			this.FavoritesTree.ShowNodeToolTips = true;
			this.FavoritesTree.ShowPlusMinus = false;
			this.FavoritesTree.ShowRootLines = false;
			this.FavoritesTree.Size = new System.Drawing.Size(316, 647);
			this.FavoritesTree.Sorted = true;
			this.FavoritesTree.TabIndex = 3;
			// 
			// AlertsListView
			// 
			this.AlertsListView.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.AlertsListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.AlertsListView.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.AlertsListView.ForeColor = System.Drawing.Color.Red;
			this.AlertsListView.FullRowSelect = true;
			this.AlertsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.AlertsListView.HoverSelection = true;
			this.AlertsListView.Location = new System.Drawing.Point(0, 25);
			this.AlertsListView.MultiSelect = false;
			this.AlertsListView.Name = "AlertsListView";
			this.AlertsListView.ShowItemToolTips = true;
			this.AlertsListView.Size = new System.Drawing.Size(316, 647);
			this.AlertsListView.Sorting = System.Windows.Forms.SortOrder.Descending;
			this.AlertsListView.TabIndex = 4;
			this.AlertsListView.UseCompatibleStateImageBehavior = false;
			this.AlertsListView.View = System.Windows.Forms.View.Details;
			this.AlertsListView.Visible = false;
			// 
			// RefreshTimer
			// 
			this.RefreshTimer.Enabled = true;
			this.RefreshTimer.Interval = 2000;
			this.RefreshTimer.Tick += new System.EventHandler(this.OnRefreshTimer);
			// 
			// FavUiCtrl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.AlertsListView);
			this.Controls.Add(this.FavoritesTree);
			this.Controls.Add(this.toolStrip1);
			this.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.Name = "FavUiCtrl";
			this.Size = new System.Drawing.Size(316, 672);
			this.Load += new System.EventHandler(this.OnLoad);
			this.Resize += new System.EventHandler(this.OnResize);
			this.FolderMenuStrip.ResumeLayout(false);
			this.InternetShortcutMenuStrip.ResumeLayout(false);
			this.LocalShortcutMenuStrip.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.Windows.Forms.ToolStrip toolStrip1;
		/// <summary>
		/// Shared by every folder except a root-level "Links" folder, whose own menu still copies
		/// this size.
		/// </summary>
		private System.Windows.Forms.ContextMenuStrip FolderMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem renameToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
		/// <summary>
		/// Its size is copied to each per-page menu that CreateNodeMenu builds.
		/// </summary>
		private System.Windows.Forms.ContextMenuStrip InternetShortcutMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem InternetShortcutOpenStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renameToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem InternetShortcutPropertiesToolStripMenuItem;
		/// <summary>
		/// Shared by local file, local folder and ftp shortcut nodes; its Open and Properties items
		/// get Tags in OnLoad.
		/// </summary>
		private System.Windows.Forms.ContextMenuStrip LocalShortcutMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem LocalOpenToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renameToolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem LocalShortcutPropertiesToolStripMenuItem;
        /// <summary>
        /// Docked to fill the same area as AlertsListView; OnFavoritesView and OnAlerts show one
        /// and hide the other.
        /// </summary>
        private FavTree.FavTree FavoritesTree;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem createFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem createFolderToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem createFolderToolStripMenuItem2;
		private ToolStripButton toolStripButton1;
		private ToolStripButton HotListTbbtn;
	private ToolStripMenuItem autowatchToolStripMenuItem;
	private ToolStripMenuItem stopAutowatchToolStripMenuItem;
	private ToolStripButton FavoritesTbbtn;
	/// <summary>
	/// Refilled from the tree when the alerts view opens and after each history change; clicking an
	/// alert opens its page.
	/// </summary>
	private AlertsList AlertsListView;
	/// <summary>
	/// Its text and visibility are set by the timer, PauseWatching and ResumeWatching.
	/// </summary>
	private ToolStripLabel ServiceStatusLabel;
	/// <summary>
	/// Enabled by the designer with a 2000 ms interval and drives OnRefreshTimer.
	/// </summary>
	private System.Windows.Forms.Timer RefreshTimer;
	/// <summary>
	/// Visible only in stand-alone mode while FavBusher reports a trial, and hidden after a
	/// successful activation.
	/// </summary>
	private ToolStripButton ActivateButton;
	#endregion
	}
}
