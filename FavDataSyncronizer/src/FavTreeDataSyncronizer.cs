using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;
using FavCommonData;

namespace FavDataSyncronizer
{
	/// <summary>
	/// Keeps a favorites tree and the Favorites folder in step. SyncronizeTree fills the tree from
	/// the folder and then follows it, and the program's data files, so changes made elsewhere
	/// reach the tree; the Node* calls carry the tree's own changes to the files.
	/// </summary>
	public class FavTreeDataSyncronizer
	{
		public class ItemSyncronizationEvent : EventArgs
		{
			public TreeNode Node;
		}

		public delegate void ContentChangedHandler(object sender, ItemSyncronizationEvent e);
		public delegate void PropertiesChangedHandler(object sender, ItemSyncronizationEvent e);
		public delegate void HistoryChangedEventHandler();

		public event ContentChangedHandler ContentChanged;
		public event PropertiesChangedHandler PropertiesChanged;
		public event HistoryChangedEventHandler HitoryChanged;

		public TreeView m_Tree;

		private FileSystemWatcher FavoritesWatcher;
		private FileSystemWatcher DataWatcher;

		/// <summary>
		/// Property saves made inside Begin/EndChangeProperties, and for a second after, are the
		/// program's own and are not reported back as changes.
		/// </summary>
		private int ChangePropertiesLevel = 0;
		private DateTime ChangePropertiesEnded = DateTime.MinValue;

		public FavTreeDataSyncronizer()
		{
		}

		public void SyncronizeTree(TreeView Tree)
		{
			m_Tree = Tree;
			HistoryData.Load();
			SyntheticFeedsList.Load();

			m_Tree.BeginUpdate();
			m_Tree.Nodes.Clear();
			if (Directory.Exists(SystemData.FavoritesPath))
			{
				FillLevel(m_Tree.Nodes, SystemData.FavoritesPath);
			}
			// In the tree's own order (its node sorter), whichever order the runtime adds nodes in.
			m_Tree.Sort();
			m_Tree.EndUpdate();

			if (Directory.Exists(SystemData.FavoritesPath))
			{
				FavoritesWatcher = new FileSystemWatcher(SystemData.FavoritesPath.Replace('\\', Path.DirectorySeparatorChar));
				FavoritesWatcher.IncludeSubdirectories = true;
				FavoritesWatcher.Created += new FileSystemEventHandler(OnFavoriteCreatedOrChanged);
				FavoritesWatcher.Changed += new FileSystemEventHandler(OnFavoriteCreatedOrChanged);
				FavoritesWatcher.Deleted += new FileSystemEventHandler(OnFavoriteDeleted);
				FavoritesWatcher.Renamed += new RenamedEventHandler(OnFavoriteRenamed);
				FavoritesWatcher.EnableRaisingEvents = true;
			}

			Directory.CreateDirectory(SystemData.ApplicationDataPath);
			DataWatcher = new FileSystemWatcher(SystemData.ApplicationDataPath.Replace('\\', Path.DirectorySeparatorChar));
			DataWatcher.IncludeSubdirectories = true;
			DataWatcher.Created += new FileSystemEventHandler(OnDataFileChanged);
			DataWatcher.Changed += new FileSystemEventHandler(OnDataFileChanged);
			DataWatcher.EnableRaisingEvents = true;
		}

		public void Dispose()
		{
			if (FavoritesWatcher != null)
				FavoritesWatcher.Dispose();
			if (DataWatcher != null)
				DataWatcher.Dispose();
		}

		public void BeginChangeProperties()
		{
			ChangePropertiesLevel++;
		}

		public void EndChangeProperties()
		{
			ChangePropertiesLevel--;
			ChangePropertiesEnded = DateTime.Now;
		}

		#region Reading the Favorites folder

		private void FillLevel(TreeNodeCollection Nodes, string DirPath)
		{
			foreach (string SubDir in Directory.GetDirectories(DirPath))
			{
				FillLevel(AddNode(Nodes, SubDir).Nodes, SubDir);
			}
			foreach (string File in Directory.GetFiles(DirPath))
			{
				AddNode(Nodes, File);
			}
		}

		/// <summary>
		/// Adds a node for a folder, a .url or a .lnk file; returns null for any other file. Pages
		/// get their tracking properties, loaded by the node's path in the tree.
		/// </summary>
		private TreeNode AddNode(TreeNodeCollection Nodes, string FilePath)
		{
			FavTreeNodeData Data = new FavTreeNodeData();
			Data.Order = -1;
			Data.NodeType = FavNodeType.Unknown;
			TreeNode Node = new TreeNode(Path.GetFileNameWithoutExtension(FilePath));
			Node.Tag = Data;
			string Extension = Path.GetExtension(FilePath).ToLower();
			if (Directory.Exists(FilePath))
			{
				Node.Text = Path.GetFileName(FilePath);
				Data.NodeType = FavNodeType.Folder;
			}
			else if (Extension == ".lnk")
			{
				Data.NodeType = FavNodeType.LocalShortcutFile;
			}
			else if (Extension != ".url")
			{
				return null;
			}
			Nodes.Add(Node);
			if (Extension == ".url")
				ReadShortcut(Node, FilePath);
			return Node;
		}

		/// <summary>
		/// Sets the node's URL and its type from the URL's scheme: http pages can be tracked,
		/// file URLs of folders are local folders, and any other URL is a page that cannot.
		/// </summary>
		private void ReadShortcut(TreeNode Node, string FilePath)
		{
			FavTreeNodeData Data = (FavTreeNodeData)Node.Tag;
			Data.URL = "";
			try
			{
				foreach (string Line in File.ReadAllLines(FilePath))
				{
					if (Line.StartsWith("URL=", StringComparison.OrdinalIgnoreCase))
					{
						Data.URL = Line.Substring(4).Trim();
						break;
					}
				}
			}
			catch (IOException)
			{
			}

			Uri Address;
			Uri.TryCreate(Data.URL, UriKind.Absolute, out Address);
			if (Address != null && Address.Scheme == Uri.UriSchemeHttp)
			{
				Data.NodeType = FavNodeType.InternetShortcutHttp;
				InternetShortcutData ISD = new InternetShortcutData();
				ISD.Load(Node.FullPath);
				Data.SpecificData = ISD;
			}
			else if (Address != null && Address.IsFile && Directory.Exists(Address.LocalPath))
			{
				Data.NodeType = FavNodeType.LocalShortcutFolder;
			}
			else
			{
				Data.NodeType = FavNodeType.InternetShortcutFpt;
				Node.ImageIndex = 3;
				Node.SelectedImageIndex = 3;
			}
		}

		#endregion

		#region Following the files

		private delegate void FileEventCallback(object sender, FileSystemEventArgs e);

		/// <summary>
		/// Runs the handler on the tree's thread; file events arrive on pool threads.
		/// </summary>
		private bool OnTreeThread(FileEventCallback Handler, object sender, FileSystemEventArgs e)
		{
			if (m_Tree.InvokeRequired)
			{
				m_Tree.BeginInvoke(Handler, new object[] { sender, e });
				return false;
			}
			return true;
		}

		private void OnFavoriteCreatedOrChanged(object sender, FileSystemEventArgs e)
		{
			if (!OnTreeThread(OnFavoriteCreatedOrChanged, sender, e))
				return;
			TreeNodeCollection Parent = FindParentCollection(e.Name);
			if (Parent == null)
				return;
			TreeNode Existing = FindNode(Parent, e.FullPath);
			if (Existing == null)
			{
				Existing = AddNode(Parent, e.FullPath);
				if (Existing == null)
					return;
				if (((FavTreeNodeData)Existing.Tag).NodeType == FavNodeType.Folder)
					FillLevel(Existing.Nodes, e.FullPath);
			}
			else if (Path.GetExtension(e.FullPath).ToLower() == ".url")
			{
				string OldURL = ((FavTreeNodeData)Existing.Tag).URL;
				FavNodeType OldType = ((FavTreeNodeData)Existing.Tag).NodeType;
				ReadShortcut(Existing, e.FullPath);
				if (OldURL == ((FavTreeNodeData)Existing.Tag).URL && OldType == ((FavTreeNodeData)Existing.Tag).NodeType)
					return;
			}
			else
			{
				return;
			}
			RaiseContentChanged(Existing);
		}

		private void OnFavoriteDeleted(object sender, FileSystemEventArgs e)
		{
			if (!OnTreeThread(OnFavoriteDeleted, sender, e))
				return;
			TreeNodeCollection Parent = FindParentCollection(e.Name);
			TreeNode Existing = (Parent == null) ? null : FindNode(Parent, e.FullPath);
			if (Existing == null)
				return;
			Parent.Remove(Existing);
			RaiseContentChanged(null);
		}

		private void OnFavoriteRenamed(object sender, RenamedEventArgs e)
		{
			if (!OnTreeThread(delegate(object s, FileSystemEventArgs a) { OnFavoriteRenamed(s, (RenamedEventArgs)a); }, sender, e))
				return;
			OnFavoriteDeleted(sender, new FileSystemEventArgs(WatcherChangeTypes.Deleted, Path.GetDirectoryName(e.OldFullPath), Path.GetFileName(e.OldFullPath)));
			OnFavoriteCreatedOrChanged(sender, new FileSystemEventArgs(WatcherChangeTypes.Created, Path.GetDirectoryName(e.FullPath), Path.GetFileName(e.FullPath)));
		}

		private void OnDataFileChanged(object sender, FileSystemEventArgs e)
		{
			if (!OnTreeThread(OnDataFileChanged, sender, e))
				return;
			string Name = Path.GetFileName(e.FullPath);
			if (Name == "History.dat")
			{
				HistoryData.Load();
				if (HitoryChanged != null)
					HitoryChanged();
			}
			else if (Name == "SyntheticFeeds.dat")
			{
				SyntheticFeedsList.Load();
			}
			else if (Name == "properties.dat" && ChangePropertiesLevel == 0 && (DateTime.Now - ChangePropertiesEnded).TotalSeconds > 1)
			{
				TreeNode Node = FindNodeByPath(m_Tree.Nodes, FileameProcessor.GetNodePathname(e.FullPath));
				InternetShortcutData ISD = (Node == null) ? null : ((FavTreeNodeData)Node.Tag).SpecificData as InternetShortcutData;
				if (ISD == null)
					return;
				ISD.Load(Node.FullPath);
				if (PropertiesChanged != null)
				{
					ItemSyncronizationEvent Args = new ItemSyncronizationEvent();
					Args.Node = Node;
					PropertiesChanged(this, Args);
				}
			}
		}

		private void RaiseContentChanged(TreeNode Node)
		{
			if (ContentChanged != null)
			{
				ItemSyncronizationEvent Args = new ItemSyncronizationEvent();
				Args.Node = Node;
				ContentChanged(this, Args);
			}
		}

		/// <summary>
		/// The nodes that hold the item with this path relative to the Favorites folder, or null
		/// when its folder is not in the tree.
		/// </summary>
		private TreeNodeCollection FindParentCollection(string RelativePath)
		{
			string ParentPath = Path.GetDirectoryName(RelativePath);
			if (string.IsNullOrEmpty(ParentPath))
				return m_Tree.Nodes;
			TreeNode Parent = FindNodeByPath(m_Tree.Nodes, ParentPath.Replace(Path.DirectorySeparatorChar, '\\'));
			return (Parent == null) ? null : Parent.Nodes;
		}

		private TreeNode FindNode(TreeNodeCollection Nodes, string FilePath)
		{
			string Name = Path.GetFileName(FilePath);
			foreach (TreeNode Node in Nodes)
			{
				if (Node.Text + GetExtension(Node) == Name)
					return Node;
			}
			return null;
		}

		private TreeNode FindNodeByPath(TreeNodeCollection Nodes, string NodePath)
		{
			foreach (TreeNode Node in Nodes)
			{
				if (Node.FullPath == NodePath)
					return Node;
				if (NodePath.StartsWith(Node.FullPath + "\\"))
					return FindNodeByPath(Node.Nodes, NodePath);
			}
			return null;
		}

		#endregion

		#region Changes made in the tree

		private static string GetExtension(TreeNode Node)
		{
			switch (((FavTreeNodeData)Node.Tag).NodeType)
			{
				case FavNodeType.Folder:
					return "";
				case FavNodeType.LocalShortcutFile:
					return ".lnk";
				default:
					return ".url";
			}
		}

		private static string GetFilePath(string NodePath, TreeNode Node)
		{
			return SystemData.FavoritesPath + "\\" + NodePath + GetExtension(Node);
		}

		private static string GetChildPath(TreeNode Parent, string Text)
		{
			return (Parent == null) ? Text : Parent.FullPath + "\\" + Text;
		}

		/// <summary>
		/// Moves an item's file, and the tracking data kept under its path, to a new tree path.
		/// </summary>
		private static void MoveItem(TreeNode Node, string OldPath, string NewPath)
		{
			string OldFile = GetFilePath(OldPath, Node), NewFile = GetFilePath(NewPath, Node);
			if (Directory.Exists(OldFile))
				Directory.Move(OldFile, NewFile);
			else if (File.Exists(OldFile))
				File.Move(OldFile, NewFile);

			string OldData = SystemData.ApplicationDataPath + FileameProcessor.GetItemDirName(OldPath, false);
			if (Directory.Exists(OldData))
			{
				string NewData = SystemData.ApplicationDataPath + FileameProcessor.GetItemDirName(NewPath, true);
				Directory.Delete(NewData, true);
				Directory.Move(OldData, NewData);
			}
		}

		/// <summary>
		/// Called while the node still has its old text; the node takes the new text here.
		/// </summary>
		public void NodeRenamed(TreeNode Node, string NewText)
		{
			MoveItem(Node, Node.FullPath, GetChildPath(Node.Parent, NewText));
			Node.Text = NewText;
		}

		/// <summary>
		/// The node is already out of the tree; its file or folder goes to the Recycle Bin.
		/// </summary>
		public void NodeRemoved(TreeNode Node, TreeNode Parent)
		{
			string FilePath = GetFilePath(GetChildPath(Parent, Node.Text), Node);
			if (Directory.Exists(FilePath))
				FileSystem.DeleteDirectory(FilePath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
			else if (File.Exists(FilePath))
				FileSystem.DeleteFile(FilePath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
		}

		/// <summary>
		/// The node is already under its new parent.
		/// </summary>
		public void NodeMoved(TreeNode Node, TreeNode OldParent, TreeNode NewParent)
		{
			if (OldParent == NewParent)
				return;
			MoveItem(Node, GetChildPath(OldParent, Node.Text), Node.FullPath);
		}

		public void NodeAdded(TreeNode Node)
		{
			NodeChanged(Node, ((FavTreeNodeData)Node.Tag).URL);
		}

		/// <summary>
		/// Writes the node's shortcut file with the given address.
		/// </summary>
		public void NodeChanged(TreeNode Node, string URL)
		{
			File.WriteAllText(GetFilePath(Node.FullPath, Node), "[InternetShortcut]\r\nURL=" + URL + "\r\n");
		}

		#endregion
	}
}
