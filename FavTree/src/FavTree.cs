/*
 * Owner-drawn favorites tree. Folder rows get a three-part gradient band, and other rows get a
 * plain background or the same band when selected. Text is colored by tracking state and clipped
 * before a row of action buttons. Hovering selects the row under the mouse and shows the buttons
 * whose indices match the Tag values of that node's context menu items. WM_PAINT bypasses the base
 * control: the window is rendered into a bitmap, a drop line is overlaid during a drag, and the
 * result is copied to the screen and into transparent children. A drop recomputes DropToParent and
 * DropAfterSibling, cuts the node, renumbers sibling Order values, resorts with NodeSorter and
 * raises NodeMoved, while a finished rename raises NodeRenamed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Win32;
using FavCommonData;
using FavNativeCallsHelper;

namespace FavTree
{
	public partial class FavTree : TreeView
	{
		public FavTree()
		{
			// InitializeComponent has to run first because it sets ItemHeight to 18 and assigns
			// the ImageList, and every brush built below takes its height from ItemHeight.
			InitializeComponent();

			// Misc initializations
			SetStyle(ControlStyles.ResizeRedraw, false);
			SetStyle(ControlStyles.ContainerControl, true);
			Cursor = ArrowCursor;

			System.Drawing.Drawing2D.GraphicsPath RightPath = new System.Drawing.Drawing2D.GraphicsPath();
			// The right strip brush covers a 6 px wide, row-high rectangle at the origin; the draw
			// methods translate it to the row's right edge before each fill.
			Rectangle RightRect = new Rectangle(0, 0, 6, ItemHeight);
			RightPath.AddRectangle(RightRect);

			FolRightBrush = new PathGradientBrush(RightPath);
			FolRightBrush.SurroundColors = FolSurroundColors;
			FolRightBrush.CenterColor = FolCenterColor;
			// The center point sits on the strip's left edge at half height, so with Window as the
			// surround color the strip shades from the band color on its left to the window color
			// at the control's right edge.
			FolRightBrush.CenterPoint = new PointF(0.0f, ItemHeight / 2.0f);
			FolRightBrush.FocusScales = new PointF(0.1f, 0.5f);

			// Same geometry with the highlight center color, used for selected rows.
			FolRightHighlightBrush = new PathGradientBrush(RightPath);
			FolRightHighlightBrush.SurroundColors = FolSurroundColors;
			FolRightHighlightBrush.CenterColor = FolCenterHighlightColor;
			FolRightHighlightBrush.CenterPoint = new PointF(0.0f, ItemHeight / 2.0f);
			FolRightHighlightBrush.FocusScales = new PointF(0.1f, 0.5f);

			// One left brush exists per nesting level, level i spanning Indent*(i+1) px. Drawing
			// indexes these arrays by Node.Level; levels deeper than 4 share the level 4 brush.
			for (int i = 0; i < 5; i++)
			{
				Rectangle LeftRect = new Rectangle(0, 0, Indent * (i + 1), ItemHeight);
				System.Drawing.Drawing2D.GraphicsPath LeftPath = new System.Drawing.Drawing2D.GraphicsPath();
				LeftPath.AddRectangle(LeftRect);

				FolLeftBrushes[i] = new PathGradientBrush(LeftPath);
				FolLeftBrushes[i].SurroundColors = FolSurroundColors;
				FolLeftBrushes[i].CenterColor = FolCenterColor;
				// The center sits on the right edge of each left block, so the block fades from
				// the band color at the text column to the window color toward the left edge; with
				// Indent 16, i = 1 gives a 32 px block centered at x 32.
				FolLeftBrushes[i].CenterPoint = new PointF((i + 1) * Indent, ItemHeight / 2.0f);
				FolLeftBrushes[i].FocusScales = new PointF(0.01f, 0.5f);

				FolLeftHighlightBrushes[i] = new PathGradientBrush(LeftPath);
				FolLeftHighlightBrushes[i].SurroundColors = FolSurroundColors;
				FolLeftHighlightBrushes[i].CenterColor = FolCenterHighlightColor;
				FolLeftHighlightBrushes[i].CenterPoint = new PointF((i + 1) * Indent, ItemHeight / 2.0f);
				FolLeftHighlightBrushes[i].FocusScales = new PointF(0.01f, 0.5f);
			}

			// Create buttons
			PrepareFavButtons();

			// Set custom sorter
			TreeViewNodeSorter = new NodeSorter();

			// The drag image stays hidden as a child control until OnItemDrag shows it.
			m_DragImageCtrl.Visible = false;
			Controls.Add(m_DragImageCtrl);
		}


		#region Public Properties

		[Category("Behavior")]
		[Description("Enable drad & drop")]
		public Boolean DragDropEnabled
		{
			get { return m_DragDropEnabled; }
			set { m_DragDropEnabled = value; }
		}

		private Boolean m_DragDropEnabled = false;

		#endregion Public Properties


		#region Public Members

		/// <summary>
		/// Each value is an index into m_FavButtons and the integer a context menu item's Tag must
		/// hold to show that button; PlaceFavButtons lines visible buttons up leftward from the
		/// right edge in this order.
		/// </summary>
		public enum FavButtonTypes
		{
			Open = 0,
			Feeds = 1,
			AutowatchPage = 2,
			DontAutowatchPage = 3,
			Propertires = 4,
			Summary = 5
		}

		/// <summary>
		/// A rename fills Node and NewText, and a move fills Node, OldParent and NewParent; a null
		/// parent means the root level.
		/// </summary>
		public class FavTreeEventArgs : EventArgs
		{
			public TreeNode Node;
			public string NewText;
			public TreeNode OldParent;
			public TreeNode NewParent;
		}

		public event RenameEventHandler NodeRenamed;
		public event MoveEventHandler NodeMoved;

		public delegate void RenameEventHandler(object sender, FavTreeEventArgs e);
		public delegate void MoveEventHandler(object sender, FavTreeEventArgs e);

		#endregion Public Members


		#region Internal Helpers

		/// <summary>
		/// Nodes with an Order other than -1 come first, in ascending Order. Nodes with Order -1
		/// follow, folders before other types, then by case-insensitive text. Example: orders 2 and
		/// 0, an unordered folder "b" and an unordered link "A" sort as 0, 2, b, A.
		/// </summary>
		public class NodeSorter : System.Collections.IComparer
		{
			public int Compare(object obj1, object obj2)
			{
				TreeNode TreeNode1 = obj1 as TreeNode;
				TreeNode TreeNode2 = obj2 as TreeNode;
				FavTreeNodeData Data1 = TreeNode1.Tag as FavTreeNodeData;
				FavTreeNodeData Data2 = TreeNode2.Tag as FavTreeNodeData;
				// If either node lacks FavTreeNodeData, only the texts are compared, culture-aware
				// and case-sensitive.
				if (Data1 == null || Data2 == null)
					return String.Compare(TreeNode1.Text, TreeNode2.Text);
				if (Data1.Order == -1 && Data2.Order != -1)
					return 1;
				if (Data1.Order != -1 && Data2.Order == -1)
					return -1;
				if (Data1.Order == -1 && Data2.Order == -1)
				{
					if (Data1.NodeType == FavNodeType.Folder && Data2.NodeType != FavNodeType.Folder)
						return -1;
					if (Data1.NodeType != FavNodeType.Folder && Data2.NodeType == FavNodeType.Folder)
						return 1;
					return new System.Collections.CaseInsensitiveComparer().Compare(TreeNode1.Text, TreeNode2.Text);
				}
				else
				{
					if (Data1.Order < Data2.Order)
						return -1;
					else if (Data1.Order > Data2.Order)
						return 1;
					else
						return 0;
				}
			}
		}

		#endregion Internal Helpers


		#region Internal Data

		private PathGradientBrush[] FolLeftBrushes = new PathGradientBrush[5];
		private PathGradientBrush[] FolLeftHighlightBrushes = new PathGradientBrush[5];

		/// <summary>
		/// Every gradient fades to the Window color at its edges, so highlighted bands blend into
		/// the unselected background.
		/// </summary>
		private Color[] FolSurroundColors = {Color.FromKnownColor(KnownColor.Window),
											 Color.FromKnownColor(KnownColor.Window),
											 Color.FromKnownColor(KnownColor.Window),
											 Color.FromKnownColor(KnownColor.Window)};
		private Color FolCenterColor = Color.FromArgb(0xff, 0xe6, 0xe6, 0xe6);
		private Color FolCenterHighlightColor = Color.FromKnownColor(KnownColor.LightSteelBlue);

		private Color ItemHighlightColor = Color.FromKnownColor(KnownColor.LightSteelBlue);
		private Color TextHighlightColor = Color.Blue;

		/// <summary>
		/// These index imageListNodes, where keys 1 and 2 are the opened and closed folder icons.
		/// </summary>
		private int OpenedFolderIndex = 1;
		private int ClosedFolderIndex = 2;

		private DragImageCtrl m_DragImageCtrl = new DragImageCtrl();

		/// <summary>
		/// Screen coordinates of the last handled DragOver, used to skip repeated events at the
		/// same point.
		/// </summary>
		private Point m_LastCursorPosition = new Point(0, 0);

		private Cursor ArrowCursor = new Cursor(Cursors.Arrow.CopyHandle());

		/// <summary>
		/// ForceRefresh swaps these in: regular while the service is active, italic otherwise.
		/// </summary>
		private Font NormalFont = new Font("Tahoma", 11F, FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
		private Font InactiveFont = new Font("Tahoma", 11F, FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);

		#endregion Internal Data


		#region Event Notifications

		/// <summary>
		/// The row rectangle spans the full client width at the node's top rather than the node's
		/// text bounds, because the bands reach both edges. A zero-height node has nothing to draw.
		/// Nodes without data are drawn as plain entries.
		/// </summary>
		private void OnDrawNode(object sender, DrawTreeNodeEventArgs e)
		{
			Rectangle FullNodeRect = ClientRectangle;
			Rectangle NodeRect = new Rectangle(FullNodeRect.Left, e.Node.Bounds.Top, ClientRectangle.Width, e.Node.Bounds.Height);

			if (NodeRect.Height == 0)
				return;

			if (e.Node.Tag == null)
				DrawParticularNode(e, NodeRect);
			else
			{
				FavTreeNodeData NodeData = (FavTreeNodeData)e.Node.Tag;
				if (NodeData.NodeType == FavNodeType.Folder)
					DrawFolder(e, NodeRect);
				else
					DrawParticularNode(e, NodeRect);
			}
		}

		/// <summary>
		/// Draws three fills (center band, 6 px right strip, left indent block), then the open or
		/// closed folder icon and the text. The shared brushes are built at the origin, so each is
		/// reset and translated to the row top before use; otherwise translations from earlier rows
		/// would accumulate.
		/// </summary>
		private void DrawFolder(DrawTreeNodeEventArgs e, Rectangle FullNodeRect)
		{
			PathGradientBrush FolCenterBrushLocal = FolCenterBrush;
			PathGradientBrush FolRightBrushLocal = FolRightBrush;
			PathGradientBrush[] FolLeftBrushesLocal = FolLeftBrushes;
			if (e.Node.IsSelected)
			{
				FolCenterBrushLocal = FolCenterHighlightBrush;
				FolRightBrushLocal = FolRightHighlightBrush;
				FolLeftBrushesLocal = FolLeftHighlightBrushes;
			}

			FolCenterBrushLocal.ResetTransform();
			FolCenterBrushLocal.TranslateTransform(0, e.Node.Bounds.Top);
			FolCenterBrushLocal.FocusScales = new PointF(1.0f, 0.5f);
			// The center gradient is focused on a point 10 px inside the right edge at half row
			// height.
			FolCenterBrushLocal.CenterPoint = new PointF(ClientRectangle.Right - 10, ClientRectangle.Top + ItemHeight / 2.0f);

			// The band starts after the indent column and stops 6 px short of the right edge,
			// leaving room for the strip; with Indent 16, Level 1 and width 300, this gives x 32
			// and width 262.
			Rectangle FolCenterRect = new Rectangle(FullNodeRect.Left + (e.Node.Level + 1) * Indent,
													FullNodeRect.Top, FullNodeRect.Width -
													(e.Node.Level + 1) * Indent - 6, FullNodeRect.Height);
			if (e.Node.IsSelected)
			{
				e.Graphics.FillRectangle(FolCenterBrushLocal, FolCenterRect);
			}
			else
			{
				e.Graphics.FillRectangle(FolCenterBrushLocal, FolCenterRect);
			}

			FolRightBrushLocal.ResetTransform();
			FolRightBrushLocal.TranslateTransform(ClientRectangle.Right - 6, e.Node.Bounds.Top);

			Rectangle FolRightRect = new Rectangle(ClientRectangle.Right - 6, FullNodeRect.Top, 6, FullNodeRect.Height);
			e.Graphics.FillRectangle(FolRightBrushLocal, FolRightRect);

			// Levels past the last brush reuse it; for example, Level 7 uses index 4.
			int BrushLevel = Math.Min(e.Node.Level, FolLeftBrushesLocal.Length - 1);
			FolLeftBrushesLocal[BrushLevel].ResetTransform();
			FolLeftBrushesLocal[BrushLevel].TranslateTransform(0, e.Node.Bounds.Top);

			Rectangle FolLeftRect = new Rectangle(0, FullNodeRect.Top, (e.Node.Level + 1) * Indent, FullNodeRect.Height);
			e.Graphics.FillRectangle(FolLeftBrushesLocal[BrushLevel], FolLeftRect);

			// The icon goes in the indent column just left of the text; a drawing failure, such as
			// an index the image list lacks, is swallowed so the text is still drawn.
			try
			{
				if (e.Node.IsExpanded)
					ImageList.Draw(e.Graphics, new Point(e.Node.Bounds.Left - Indent, e.Node.Bounds.Top), OpenedFolderIndex);
				else
					ImageList.Draw(e.Graphics, new Point(e.Node.Bounds.Left - Indent, e.Node.Bounds.Top), ClosedFolderIndex);
			}
			catch (Exception)
			{
			}

			// Draw text
			int IdentationWidth = Indent * (e.Node.Level + 1);
			Rectangle FolRect = new Rectangle(e.Bounds.Left + IdentationWidth, e.Bounds.Top + 1,
											  e.Bounds.Width - IdentationWidth, e.Bounds.Height - 1);
			// On a selected row the text stops 2 px before the leftmost visible button; with text
			// left at 32 and buttons starting at 258, the width becomes 224.
			if (e.Node.IsSelected)
			{
				// Relimit text rectangle
				FolRect.Width = GetButtonsLeftBound() - FolRect.Left - 2;
			}

			SolidBrush StringBrush = new SolidBrush(ChoiseNodeColor(e.Node));
			StringFormat StringFormat = new StringFormat();
			StringFormat.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
			StringFormat.Trimming = StringTrimming.EllipsisCharacter;
			e.Graphics.PageUnit = System.Drawing.GraphicsUnit.Pixel;
			// When the measured line height of sample text is under 17 px, LineLimit is added so
			// only whole lines are laid out.
			SizeF TextSize = e.Graphics.MeasureString("ABC", Font, FolRect.Width, StringFormat);
			if (TextSize.Height < 17)
				StringFormat.FormatFlags |= StringFormatFlags.LineLimit;
			// A root folder whose Text is Links is displayed as Favorites Bar when GetIEVersion
			// returns 8; the node's Text itself is left unchanged.
			if (e.Node.Parent == null && e.Node.Text == "Links" && GetIEVersion() == 8)
				e.Graphics.DrawString("Favorites Bar", Font, StringBrush, FolRect, StringFormat);
			else
				e.Graphics.DrawString(e.Node.Text, Font, StringBrush, FolRect, StringFormat);
			StringBrush.Dispose();
			StringFormat.Dispose();
		}

		/// <summary>
		/// A selected row gets the same three gradient fills as a folder row. An unselected row
		/// gets a Window-colored fill across the whole row, which clears any earlier highlight.
		/// </summary>
		private void DrawParticularNode(DrawTreeNodeEventArgs e, Rectangle FullNodeRect)
		{
			if (e.Node.IsSelected)
			{
				PathGradientBrush FolCenterBrushLocal = FolCenterHighlightBrush;
				PathGradientBrush FolRightBrushLocal = FolRightHighlightBrush;
				PathGradientBrush[] FolLeftBrushesLocal = FolLeftHighlightBrushes;

				FolCenterBrushLocal.ResetTransform();
				FolCenterBrushLocal.TranslateTransform(0, e.Node.Bounds.Top);
				FolCenterBrushLocal.FocusScales = new PointF(1.0f, 0.5f);
				FolCenterBrushLocal.CenterPoint = new PointF(ClientRectangle.Right - 10, ClientRectangle.Top + ItemHeight / 2.0f);

				Rectangle FolCenterRect = new Rectangle(FullNodeRect.Left + (e.Node.Level + 1) * Indent,
														FullNodeRect.Top, FullNodeRect.Width -
														(e.Node.Level + 1) * Indent - 6, FullNodeRect.Height);
				if (e.Node.IsSelected)
				{
					e.Graphics.FillRectangle(FolCenterBrushLocal, FolCenterRect);
				}
				else
				{
					e.Graphics.FillRectangle(FolCenterBrushLocal, FolCenterRect);
				}

				FolRightBrushLocal.ResetTransform();
				FolRightBrushLocal.TranslateTransform(ClientRectangle.Right - 6, e.Node.Bounds.Top);

				Rectangle FolRightRect = new Rectangle(ClientRectangle.Right - 6, FullNodeRect.Top, 6, FullNodeRect.Height);
				e.Graphics.FillRectangle(FolRightBrushLocal, FolRightRect);

				int BrushLevel = Math.Min(e.Node.Level, FolLeftBrushesLocal.Length - 1);
				FolLeftBrushesLocal[BrushLevel].ResetTransform();
				FolLeftBrushesLocal[BrushLevel].TranslateTransform(0, e.Node.Bounds.Top);

				Rectangle FolLeftRect = new Rectangle(0, FullNodeRect.Top, (e.Node.Level + 1) * Indent, FullNodeRect.Height);
				e.Graphics.FillRectangle(FolLeftBrushesLocal[BrushLevel], FolLeftRect);
			}
			else
			{
				SolidBrush BackColorBrush = new SolidBrush(Color.FromKnownColor(KnownColor.Window));
				e.Graphics.FillRectangle(BackColorBrush, FullNodeRect);
				BackColorBrush.Dispose();
			}

			try
			{
				if (e.Node.IsSelected)
				{
					// An image index of -1 on the node falls back to the tree's own
					// SelectedImageIndex or ImageIndex.
					if (e.Node.SelectedImageIndex == -1)
						ImageList.Draw(e.Graphics, new Point(e.Node.Bounds.Left - Indent, e.Node.Bounds.Top), SelectedImageIndex);
					else
						ImageList.Draw(e.Graphics, new Point(e.Node.Bounds.Left - Indent, e.Node.Bounds.Top), e.Node.SelectedImageIndex);
				}
				else
				{
					if (e.Node.ImageIndex == -1)
						ImageList.Draw(e.Graphics, new Point(e.Node.Bounds.Left - Indent, e.Node.Bounds.Top), ImageIndex);
					else
						ImageList.Draw(e.Graphics, new Point(e.Node.Bounds.Left - Indent, e.Node.Bounds.Top), e.Node.ImageIndex);
				}
			}
			catch (Exception)
			{
			}

			// Draw text
			int IdentationWidth = Indent * (e.Node.Level + 1);
			Rectangle ParticilarRect = new Rectangle(e.Bounds.Left + IdentationWidth, e.Bounds.Top + 1,
													 e.Bounds.Width - IdentationWidth, e.Bounds.Height - 1);
			if (e.Node.IsSelected)
			{
				// Relimit text rectangle
				ParticilarRect.Width = GetButtonsLeftBound() - ParticilarRect.Left - 2;
			}
			Rectangle RectBoundsRect = ParticilarRect;
			RectBoundsRect.Width = Math.Min(ParticilarRect.Width, e.Node.Bounds.Width);

			SolidBrush StringBrush = new SolidBrush(ChoiseNodeColor(e.Node));
			StringFormat StringFormat = new StringFormat();
			StringFormat.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
			StringFormat.Trimming = StringTrimming.EllipsisCharacter;
			e.Graphics.PageUnit = System.Drawing.GraphicsUnit.Pixel;
			SizeF TextSize = e.Graphics.MeasureString("ABC", Font, ParticilarRect.Width, StringFormat);
			if (TextSize.Height < 17)
				StringFormat.FormatFlags |= StringFormatFlags.LineLimit;
			e.Graphics.DrawString(e.Node.Text, Font, StringBrush, ParticilarRect, StringFormat);
			StringBrush.Dispose();
			StringFormat.Dispose();
		}

		/// <summary>
		/// Replaces the base WM_PAINT handling. The control draws itself into a bitmap of its full
		/// window size, adds the drop line on a second bitmap while a drag shows one, and copies
		/// the result to the screen and into each visible transparent child. Because WM_PAINT is
		/// not passed on, the client area is validated by hand at the end.
		/// </summary>
		private void CustomPaint()
		{
			// Calculate on-screen offset between windows (normalized to > 0)
			Point ParentLocation = Parent.PointToScreen(Location);
			// Example: a 2 px border puts the client origin 2 px right of and below the window
			// origin, giving TransparentOffset (-2, -2); this shifts the whole-window bitmap so
			// its client part lands at client (0, 0).
			Point ClientLocation = PointToScreen(ClientRectangle.Location);

			// Create graphics object
			Graphics Graph = CreateGraphics();
			Graph.ResetClip();

			// Exclude child transparent controls from drawing.
			// This is for areas which will draw children transparent windows
			foreach (Control ChildControl in Controls)
			{
				// Excluding these areas keeps this draw off the transparent children; they receive
				// their part of the bitmap in the loop further down.
				if (ChildControl.Visible && ChildControl.BackColor == Color.Transparent)
					Graph.ExcludeClip(new Rectangle(ChildControl.Location, ChildControl.Size));
			}

			// Create bitmap same size as ours window
			Bitmap TmpBitmap = new Bitmap(Width, Height, Graph);

			// Draw ourselve into bitmap
			Rectangle WholeRealClientRect = new Rectangle(0, 0, Width, Height);
			DrawToBitmap(TmpBitmap, WholeRealClientRect);

			// Draw to the screen - not only client part
			Point TransparentOffset = new Point(ParentLocation.X - ClientLocation.X, ParentLocation.Y - ClientLocation.Y);

			// Modify dest bitmap
			Bitmap DestBitmap = null;
			// Where the line goes: after a sibling, it sits under that sibling's lowest visible
			// descendant at the sibling's indent. Into a parent with no sibling, it sits under the
			// parent row at the child indent. At the root with no sibling, it runs along the top.
			if (InsideDrad && PaintDropPlaceLine)
			{
				if (DropAfterSibling != null)
					DestBitmap = DrawLineToBitmap(TmpBitmap, GetNodeGroupBottom(DropAfterSibling), TransparentOffset, DropAfterSibling.Level * Indent);
				else if (DropToParent != null)
					DestBitmap = DrawLineToBitmap(TmpBitmap, DropToParent.Bounds.Bottom, TransparentOffset, (DropToParent.Level + 1) * Indent);
				else
					DestBitmap = DrawLineToBitmap(TmpBitmap, ClientRectangle.Top, TransparentOffset, 0);
			}
			else
				DestBitmap = TmpBitmap;

			// Draw bitmap
			Graph.DrawImage(DestBitmap, TransparentOffset.X, TransparentOffset.Y, WholeRealClientRect, GraphicsUnit.Pixel);

			// Release device
			Graph.Dispose();

			// Draw childs
			foreach (Control ChildControl in Controls)
			{
				// Only visible transparent children are painted here, matching the areas excluded
				// from the clip above.
				if (!ChildControl.Visible || ChildControl.BackColor != Color.Transparent)
					continue;

				// Create child graphics
				Graphics ChildGraph = ChildControl.CreateGraphics();

				// Find what portion of image should be drawn into the child
				Rectangle ControlScreenRect = new Rectangle(ChildControl.Location, ChildControl.Size);
				// Child locations are client coordinates while the bitmap is in window
				// coordinates, so subtracting the offset adds the border back; a child at (10, 40)
				// with offset (-2, -2) reads the bitmap from (12, 42).
				ControlScreenRect.Offset(-TransparentOffset.X, -TransparentOffset.Y);

				// Draw
				ChildGraph.DrawImage(DestBitmap, ChildControl.ClientRectangle, ControlScreenRect, GraphicsUnit.Pixel);
				ChildGraph.Dispose();

				// Validate all if it's not destroyed
				ChildControl.Invalidate();
			}

			// Both bitmaps are made anew on every paint.
			if (DestBitmap != TmpBitmap)
				DestBitmap.Dispose();
			// The bitmaps are recreated on each paint and are not kept between paints.
			TmpBitmap.Dispose();

			// Validate our client area
			NativeCallsHelper.RECT validateRect = new NativeCallsHelper.RECT();
			validateRect.left = ClientRectangle.Left;
			validateRect.top = ClientRectangle.Top;
			validateRect.right = ClientRectangle.Right;
			validateRect.bottom = ClientRectangle.Bottom;
			// Without this ValidateRect the client area stays invalid, because the base handler
			// never ran, and WM_PAINT keeps arriving.
			NativeCallsHelper.ValidateRect(Handle, validateRect);
		}

		/// <summary>
		/// Returns the lowest Bounds.Bottom among a node and its visible descendants, which is
		/// where a drop line after the node's whole subtree belongs. Example: an expanded folder
		/// ending at 36 whose children end at 54 and 72 gives 72; collapsed, its children are not
		/// visible and it gives 36.
		/// </summary>
		private int GetNodeGroupBottom(TreeNode Node)
		{
			return GetNodeGroupBottomLevel(Node, 0);
		}

		/// <summary>
		/// Children are visited only when their parent is visible, and the running maximum is
		/// passed down and returned through the recursion.
		/// </summary>
		private int GetNodeGroupBottomLevel(TreeNode Node, int LowestFoundBottom)
		{
			int LocalLowestFoundBottom = LowestFoundBottom;
			if (Node.IsVisible)
			{
				if (Node.Bounds.Bottom > LocalLowestFoundBottom)
					LocalLowestFoundBottom = Node.Bounds.Bottom;
				foreach (TreeNode ChildNode in Node.Nodes)
				{
					LocalLowestFoundBottom = GetNodeGroupBottomLevel(ChildNode, LocalLowestFoundBottom);
				}
			}
			return LocalLowestFoundBottom;
		}

		/// <summary>
		/// Takes the part of the registry Version value before the first dot, so "8.0" gives 8; "7"
		/// is the default argument returned when the value is absent. The value is read only when a
		/// root folder named Links is drawn, on each such draw.
		/// </summary>
		private int GetIEVersion()
		{
			string Version = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Internet Explorer", "Version", "7");
			string[] VersionParts = Version.Split('.');
			return Convert.ToInt32(VersionParts[0]);
		}

		/// <summary>
		/// A folder is red when the service is active and any tracked page below it has changed. A
		/// tracked page is red when it has changed and the service is active. Other tracked pages
		/// and folders are black. Untracked pages, all other node types and nodes without
		/// FavTreeNodeData are gray.
		/// </summary>
		private Color ChoiseNodeColor(TreeNode Node)
		{
			if (Node.Tag == null)
				return Color.Gray;
			switch (((FavTreeNodeData)Node.Tag).NodeType)
			{
				case FavNodeType.Folder:
					if (SystemData.IsServiceActive())
					{
						if (FolderContainsNews(Node))
							return Color.Red;
						else
							return Color.Black;
					}
					else
						return Color.Black;

				case FavNodeType.InternetShortcutHttp:
					FavTreeNodeData InetFileNodeData = (FavTreeNodeData)Node.Tag;
					// HTTP shortcut nodes must carry InternetShortcutData or null in SpecificData,
					// since the direct cast throws for any other type.
					InternetShortcutData ISD = (InternetShortcutData)(InetFileNodeData.SpecificData);
					if (ISD != null && ISD.AutoWatch)
					{
						if (SystemData.IsServiceActive())
						{
							if (InetFileNodeData.WasChanged())
								return Color.Red;
							else
								return Color.Black;
						}
						else
							return Color.Black;
					}
					break;
				default:
					break;
			}

			return Color.Gray;
		}

		/// <summary>
		/// This walks every descendant, collapsed ones included, and returns at the first changed
		/// auto-watched page. Nodes without FavTreeNodeData are skipped.
		/// </summary>
		private Boolean FolderContainsNews(TreeNode Node)
		{
			foreach (TreeNode ChildNode in Node.Nodes)
			{
				// Child tags must be FavTreeNodeData or null, since the direct cast throws for any
				// other type.
				FavTreeNodeData ChildData = (FavTreeNodeData)ChildNode.Tag;
				if (ChildData == null)
					continue;
				switch (ChildData.NodeType)
				{
					case FavNodeType.Folder:
						{
							if (FolderContainsNews(ChildNode))
								return true;
						}
						break;
					case FavNodeType.InternetShortcutHttp:
						{
							InternetShortcutData ISD = (InternetShortcutData)ChildData.SpecificData;
							if (ISD != null && ISD.AutoWatch && ChildData.WasChanged())
								return true;
						}
						break;
				}
			}
			return false;
		}

		/// <summary>
		/// A left-click on a folder acts as an accordion: every sibling before and after it at its
		/// level is collapsed, then the clicked folder toggles, so at most one folder per level
		/// stays open. Left-clicked nodes must carry FavTreeNodeData, because the Tag is
		/// dereferenced once the button test passes.
		/// </summary>
		private void OnNodeClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			// Collapse other root folders. Left mouse button handling
			if (e.Button != MouseButtons.Left ||
				((FavTreeNodeData)e.Node.Tag).NodeType != FavNodeType.Folder)
			{
				return;
			}

			TreeNode TmpNode = e.Node.PrevNode;
			while (TmpNode != null)
			{
				TmpNode.Collapse();
				TmpNode = TmpNode.PrevNode;
			}
			TmpNode = e.Node.NextNode;
			while (TmpNode != null)
			{
				TmpNode.Collapse();
				TmpNode = TmpNode.NextNode;
			}
			e.Node.Toggle();
			// Update repaints immediately so the collapsed and toggled rows show before the
			// handler returns.
			Update();
		}

		/// <summary>
		/// A double-click on a non-folder runs the first item of its context menu, so such nodes
		/// need a ContextMenuStrip with at least one item.
		/// </summary>
		private void OnNodeDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (((FavTreeNodeData)e.Node.Tag).NodeType != FavNodeType.Folder)
			{
				// Call first menu item action
				e.Node.ContextMenuStrip.Items[0].PerformClick();
			}
		}

		/// <summary>
		/// Rebuilds both center brushes for the new width, because their path spans the full client
		/// width. A zero width keeps the old brushes. The path is one row high at y 0, and the draw
		/// methods translate it to each row.
		/// </summary>
		private void OnResize(object sender, EventArgs e)
		{
			Rectangle FolCenterRect = ClientRectangle;
			Rectangle FolRect = new Rectangle(FolCenterRect.Left, 0, ClientRectangle.Width, ItemHeight);

			if (FolRect.Width == 0)
				return;

			// The brushes of the previous width are released before they are replaced.
			if (FolCenterBrush != null)
				FolCenterBrush.Dispose();
			if (FolCenterHighlightBrush != null)
				FolCenterHighlightBrush.Dispose();
			System.Drawing.Drawing2D.GraphicsPath PathCenter = new System.Drawing.Drawing2D.GraphicsPath();
			PathCenter.AddRectangle(FolRect);
			FolCenterBrush = new PathGradientBrush(PathCenter);
			FolCenterBrush.SurroundColors = FolSurroundColors;
			FolCenterBrush.CenterColor = FolCenterColor;

			FolCenterHighlightBrush = new PathGradientBrush(PathCenter);
			FolCenterHighlightBrush.SurroundColors = FolSurroundColors;
			FolCenterHighlightBrush.CenterColor = FolCenterHighlightColor;
			PathCenter.Dispose();

			NativeCallsHelper.ShowScrollBar(Handle, 0, false);
			// The buttons are right-aligned, so a width change moves them; they are placed on the
			// selected node's row.
			PlaceFavButtons(SelectedNode);
		}

		/// <summary>
		/// Hover drives selection. The node under the cursor gets the buttons and becomes
		/// SelectedNode, so the highlight band follows the mouse; over empty space the buttons are
		/// hidden and the selection is cleared.
		/// </summary>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			TreeNode FavNode = GetNodeAt(e.Location);
			ShowFavButtons(FavNode);
			if (SelectedNode != FavNode)
				SelectedNode = FavNode;
		}

		/// <summary>
		/// Meant for a context menu's Opening event: the row's menu is cancelled when the cursor is
		/// over a visible fav button. The hit test runs in the button's client coordinates, with X
		/// in [0, Width) and Y in [0, Height).
		/// </summary>
		public void OnItemMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Check if cursor over any visible fav button
			// NOTE: use just Cancel = true to cancel !!!
			foreach (FavButton FButton in m_FavButtons)
			{
				if (!FButton.Visible)
					continue;
				Point ButtonMouse = FButton.PointToClient(Cursor.Position);
				if (ButtonMouse.X >= 0 && ButtonMouse.X < FButton.Width &&
					ButtonMouse.Y >= 0 && ButtonMouse.Y < FButton.Height)
				{
					e.Cancel = true;
					break;
				}
			}
		}

		// Mono's TreeView scrolls the rows below a node that opens or closes, and then waits for
		// the X expose event of that scroll, which the watcher's own message loop thread can take
		// first, so the window freezes. Between BeginUpdate and EndUpdate it repaints instead;
		// EndUpdate is posted, so it runs once the node has opened or closed.
		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			BeginUpdate();
			BeginInvoke(new MethodInvoker(EndUpdate));
			base.OnBeforeExpand(e);
		}

		protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
		{
			BeginUpdate();
			BeginInvoke(new MethodInvoker(EndUpdate));
			base.OnBeforeCollapse(e);
		}

		/// <summary>
		/// WM_ERASEBKGND is swallowed because CustomPaint covers the window with a full bitmap, so
		/// a separate background erase is not needed.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case 0x000F: //WM_PAINT
					CustomPaint();
					break;

				case 0x0014: //WM_ERASEBKGND
					break;

				default:
					base.WndProc(ref m);
					break;
			}  //switch(messg)


		}

		/// <summary>
		/// LabelEdit is on only for this edit, and OnAfterLabelEdit turns it off again, so clicking
		/// a label does not start editing on its own.
		/// </summary>
		public void BeginRenameNode(TreeNode Node)
		{
			LabelEdit = true;
			Node.BeginEdit();
		}

		/// <summary>
		/// The horizontal scroll position is reset to 0 after each edit. A null label means the
		/// edit was cancelled. An empty label is refused and reopens the editor, so a name cannot be
		/// blanked. A non-empty label raises NodeRenamed.
		/// </summary>
		private void OnAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			NativeCallsHelper.SetScrollPos(Handle, 0, 0, true);
			if (e.Label == null)
			{
				e.Node.EndEdit(true);
				LabelEdit = false;
				return;
			}
			else if (e.Label.Length > 0)
			{
				e.Node.EndEdit(false);
				LabelEdit = false;

				// During AfterLabelEdit the node's Text still holds the old name, so handlers must
				// read the new name from NewText.
				FavTreeEventArgs TeArgs = new FavTreeEventArgs();
				TeArgs.Node = e.Node;
				TeArgs.NewText = e.Label;
				NodeRenamed(this, TeArgs);
				return;
			}
			else
			{
				// Cancelling and reopening the editor keeps the old name and lets the user type
				// again.
				e.CancelEdit = true;
				e.Node.EndEdit(false);
				e.Node.BeginEdit();
			}
		}

		#endregion Event Notifications


		#region Support of Fav Buttons

		/// <summary>
		/// Creates one hidden button per FavButtonTypes value, at the index equal to that value,
		/// each with an embedded icon resource and a tooltip, and adds it as a child control. Only
		/// Feeds has a disabled image. PlaceFavButtons moves buttons onto a row when they are
		/// shown.
		/// </summary>
		private void PrepareFavButtons()
		{
			m_FavButtons = new FavButton[Enum.GetValues(typeof(FavButtonTypes)).Length];
			m_FavButtons[(int)FavButtonTypes.Open] = new FavButton();
			m_FavButtons[(int)FavButtonTypes.Open].Image = new Icon(typeof(FavTree), "Graphics.OpenButton.ico");
			m_FavButtons[(int)FavButtonTypes.Open].ToolTipText = "Open web page (Ctrl to open in new tab)";
			m_FavButtons[(int)FavButtonTypes.Open].Location = new Point(320, 164);
			m_FavButtons[(int)FavButtonTypes.Open].Visible = false;
			Controls.Add(m_FavButtons[(int)FavButtonTypes.Open]);

			m_FavButtons[(int)FavButtonTypes.Feeds] = new FavButton();
			m_FavButtons[(int)FavButtonTypes.Feeds].Image = new Icon(typeof(FavTree), "Graphics.FeedsButton.ico");
			m_FavButtons[(int)FavButtonTypes.Feeds].DisabledImage = new Icon(typeof(FavTree), "Graphics.FeedButtonDis.ico");
			m_FavButtons[(int)FavButtonTypes.Feeds].ToolTipText = "Check News";
			m_FavButtons[(int)FavButtonTypes.Feeds].Location = new Point(320, 164);
			m_FavButtons[(int)FavButtonTypes.Feeds].Visible = false;
			Controls.Add(m_FavButtons[(int)FavButtonTypes.Feeds]);

			m_FavButtons[(int)FavButtonTypes.AutowatchPage] = new FavButton();
			m_FavButtons[(int)FavButtonTypes.AutowatchPage].Image = new Icon(typeof(FavTree), "Graphics.AutowatchPage.ico");
			m_FavButtons[(int)FavButtonTypes.AutowatchPage].ToolTipText = "Automatically Track";
			m_FavButtons[(int)FavButtonTypes.AutowatchPage].Location = new Point(320, 164);
			m_FavButtons[(int)FavButtonTypes.AutowatchPage].Visible = false;
			Controls.Add(m_FavButtons[(int)FavButtonTypes.AutowatchPage]);

			m_FavButtons[(int)FavButtonTypes.DontAutowatchPage] = new FavButton();
			m_FavButtons[(int)FavButtonTypes.DontAutowatchPage].Image = new Icon(typeof(FavTree), "Graphics.DontAutowatchPage.ico");
			m_FavButtons[(int)FavButtonTypes.DontAutowatchPage].ToolTipText = "Stop Tracling";
			m_FavButtons[(int)FavButtonTypes.DontAutowatchPage].Location = new Point(320, 164);
			m_FavButtons[(int)FavButtonTypes.DontAutowatchPage].Visible = false;
			Controls.Add(m_FavButtons[(int)FavButtonTypes.DontAutowatchPage]);

			m_FavButtons[(int)FavButtonTypes.Propertires] = new FavButton();
			m_FavButtons[(int)FavButtonTypes.Propertires].Image = new Icon(typeof(FavTree), "Graphics.PropertiesButton.ico");
			m_FavButtons[(int)FavButtonTypes.Propertires].ToolTipText = "Properties";
			m_FavButtons[(int)FavButtonTypes.Propertires].Location = new Point(320, 164);
			m_FavButtons[(int)FavButtonTypes.Propertires].Visible = false;
			Controls.Add(m_FavButtons[(int)FavButtonTypes.Propertires]);

			m_FavButtons[(int)FavButtonTypes.Summary] = new FavButton();
			m_FavButtons[(int)FavButtonTypes.Summary].Image = new Icon(typeof(FavTree), "Graphics.SummaryButton.ico");
			m_FavButtons[(int)FavButtonTypes.Summary].ToolTipText = "Folder Summary";
			m_FavButtons[(int)FavButtonTypes.Summary].Location = new Point(320, 164);
			m_FavButtons[(int)FavButtonTypes.Summary].Visible = false;
			Controls.Add(m_FavButtons[(int)FavButtonTypes.Summary]);
		}

		/// <summary>
		/// All buttons are hidden first. Then a button is shown for each context menu item whose
		/// Tag converts to an index into m_FavButtons, and the item is attached to that button.
		/// Example: Tags 0 and 4 show Open and Properties. Non-integer or out-of-range tags are
		/// skipped by the catch.
		/// </summary>
		public void ShowFavButtons(TreeNode Node)
		{
			// Hide all
			foreach (FavButton FButton in m_FavButtons)
			{
				FButton.Visible = false;
			}

			// Node empty ?
			if (Node != null && Node.ContextMenuStrip != null)
			{
				// Create buttons acording to menu items
				foreach (ToolStripItem MenuItem in Node.ContextMenuStrip.Items)
				{
					if (MenuItem.Tag != null)
					{
						try
						{
							int ButtonIndex = Convert.ToInt32(MenuItem.Tag);
							m_FavButtons[ButtonIndex].AssociatedMenuItem = MenuItem;
							m_FavButtons[ButtonIndex].Visible = true;
						}
						catch (Exception)
						{
						}
					}
				}

				PlaceFavButtons(Node);
			}
		}

		/// <summary>
		/// Visible buttons are packed leftward from the right edge in array order, at the node's
		/// top. Example: client width 300 and two 20 px buttons give x 278 for the first and 258
		/// for the second.
		/// </summary>
		private void PlaceFavButtons(TreeNode Node)
		{
			if (Node != null)
			{
				int OffsetFromRight = 0;
				foreach (FavButton FButton in m_FavButtons)
				{
					if (!FButton.Visible)
						continue;

					FButton.Location = new Point(ClientRectangle.Width - (OffsetFromRight + FButton.Width + 2),
												 Node.Bounds.Y);
					OffsetFromRight += FButton.Width;
				}
			}
		}

		/// <summary>
		/// Returns the smallest Left among visible buttons, or ClientRectangle.Right when none is
		/// visible, so unselected-style text gets the full width.
		/// </summary>
		private int GetButtonsLeftBound()
		{
			int AroundLeftPos = ClientRectangle.Right;
			foreach (FavButton FButton in m_FavButtons)
			{
				if (FButton.Visible && FButton.Left < AroundLeftPos)
					AroundLeftPos = FButton.Left;
			}
			return AroundLeftPos;
		}

		/// <summary>
		/// Returns the Feeds button's bottom-left pixel in screen coordinates; a button at (230,
		/// 36) that is 20 px high gives client point (230, 55) before conversion.
		/// </summary>
		public Point GetFeedsDropLocation()
		{
			Point DropLoc = m_FavButtons[(int)FavButtonTypes.Feeds].Location;
			Point FeedsPoint = new Point(DropLoc.X, m_FavButtons[(int)FavButtonTypes.Feeds].Location.Y +
											m_FavButtons[(int)FavButtonTypes.Feeds].Size.Height - 1);
			return PointToScreen(FeedsPoint);
		}

		/// <summary>
		/// Indexed by FavButtonTypes and filled once by PrepareFavButtons during construction.
		/// </summary>
		private FavButton[] m_FavButtons;

		#endregion Support of Fav Buttons


		#region Drag & Drop Support

		/// <summary>
		/// Starts a move drag. The buttons are hidden, and the drag image is sized to the row from
		/// its icon column to 2 px before the right edge and placed over the node. It also records
		/// where inside the row the cursor grabbed, so it can follow without jumping. DoDragDrop
		/// does not return until the drag ends.
		/// </summary>
		private void OnItemDrag(object sender, ItemDragEventArgs e)
		{
			if (!m_DragDropEnabled)
				return;

			InsideDrad = true;

			// Disable menu
			foreach (FavButton FButton in m_FavButtons)
			{
				FButton.Visible = false;
			}

			TreeNode ItemNode = e.Item as TreeNode;
			if (ItemNode != null)
			{
				Rectangle ItemBounds = ItemNode.Bounds;
				ItemBounds.X -= Indent;
				ItemBounds.Width = ClientRectangle.Width - (ItemNode.Bounds.Left -Indent) - 2;
				ItemBounds.Height = ItemHeight;
				
				Point MousePos = PointToClient(Cursor.Position);

				m_DragImageCtrl.Location = new Point(ItemBounds.Left, ItemBounds.Top);
				m_DragImageCtrl.Size = new Size(ItemBounds.Width, ItemBounds.Height);
				m_DragImageCtrl.m_ImageList = ImageList;
				m_DragImageCtrl.m_ImageIndex = ItemNode.ImageIndex;
				m_DragImageCtrl.m_Text = ItemNode.Text;
				m_DragImageCtrl.m_TextColor = ForeColor;
				m_DragImageCtrl.Font = Font;
				m_DragImageCtrl.m_Indent = Indent;
				m_DragImageCtrl.m_CursorOffset = new Size(MousePos.X - ItemBounds.Left, MousePos.Y - ItemBounds.Top);
				m_DragImageCtrl.m_Opacity = 0.4F;
				m_DragImageCtrl.Visible = true;

				DoDragDrop(e.Item, DragDropEffects.Move);
			}
		}

		private void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// The move effect is set only when the event is raised for this tree.
			if (!(sender is TreeView) || sender != this)
				return;

			e.Effect = DragDropEffects.Move;
			m_DragImageCtrl.Visible = true;
		}

		/// <summary>
		/// Only TreeNode data is accepted. The target is recomputed from the cursor at drop time,
		/// then the node is cut, the order numbers of its old siblings close the gap, the node is
		/// pasted, its new siblings make room, and the tree is resorted.
		/// </summary>
		private void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (!e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
			{
				e.Effect = DragDropEffects.None;
				return;
			}

			TreeNode DragNode = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
			CalculateDropTarget();

			// A folder dropped into itself or into one of its own subfolders is ignored.
			for (TreeNode Ancestor = DropToParent; Ancestor != null; Ancestor = Ancestor.Parent)
				if (Ancestor == DragNode)
					return;

			// Names must be unique within a folder, but the check runs only when the parent
			// changes; reordering among the node's current siblings cannot collide with itself.
			if (DropToParent != DragNode.Parent)
			{
				// Check if such text alredy exists
				TreeNodeCollection NodesColection = Nodes;
				if (DropToParent != null)
					NodesColection = DropToParent.Nodes;
				foreach (TreeNode Node in NodesColection)
				{
					if (Node.Text == DragNode.Text)
					{
						System.Windows.Forms.MessageBox.Show("Item '" + DragNode.Text + "' already exists in this folder!");
						return;
					}
				}
			}

			// Cut
			TreeNode OldParent = DragNode.Parent;
			if (DragNode.Parent != null)
				DragNode.Parent.Nodes.Remove(DragNode);
			else
				Nodes.Remove(DragNode);

			// Any previuos IDs change so that drag item can be placed here
			TreeNodeCollection NodeOrderColection;
			// Only an ordered node leaves a gap to close: with sibling orders 0, 1, 2, 3, removing
			// 1 turns 2 and 3 into 1 and 2, while -1 siblings stay below every non-negative order
			// and are untouched.
			if (((FavTreeNodeData)DragNode.Tag).Order != -1)
			{
				NodeOrderColection = Nodes;
				if (OldParent != null)
					NodeOrderColection = OldParent.Nodes;
				foreach (TreeNode Node in NodeOrderColection)
				{
					if (((FavTreeNodeData)Node.Tag).Order >= ((FavTreeNodeData)DragNode.Tag).Order)
						((FavTreeNodeData)Node.Tag).Order--;
				}
			}


			// Paste
			if (DropToParent != null)
				DropToParent.Nodes.Add(DragNode);
			else
			{
				Nodes.Add(DragNode);
			}

			// Calculate new ID
			TreeNodeCollection NewNodesNew = Nodes;
			if (DropToParent != null)
				NewNodesNew = DropToParent.Nodes;

			// Unordered siblings, including the dragged node for now, are numbered in collection
			// order after the ordered ones. Example: A(0), B(-1), C(-1) become 0, 1, 2. The
			// dragged node then takes its sibling's order plus one.
			if (DropAfterSibling != null)
			{
				int LocalMaxOrder = 0;
				foreach (TreeNode Node in NewNodesNew)
				{
					if (((FavTreeNodeData)Node.Tag).Order == -1)		// for preven -1 in antsorted order at the begginning
					{
						((FavTreeNodeData)Node.Tag).Order = LocalMaxOrder;
						LocalMaxOrder++;
					}
					else
						LocalMaxOrder = ((FavTreeNodeData)Node.Tag).Order + 1;
				}
				((FavTreeNodeData)DragNode.Tag).Order = ((FavTreeNodeData)DropAfterSibling.Tag).Order + 1;
			}
			else
			{
				((FavTreeNodeData)DragNode.Tag).Order = 0;
			}

			// Other siblings at or above the new order shift up by one; dropping after order 1
			// among 0, 1, 2 gives the node 2 and moves the old 2 to 3. With no sibling the node
			// takes 0 and every other sibling shifts.
			foreach (TreeNode Node in NewNodesNew)
			{
				if (Node == DragNode)
					continue;
				if (((FavTreeNodeData)Node.Tag).Order >= ((FavTreeNodeData)DragNode.Tag).Order)
					((FavTreeNodeData)Node.Tag).Order++;
			}

			// Resort
			Sort();

			// SEND EVENT:
			FavTreeEventArgs TeArgs = new FavTreeEventArgs();
			TeArgs.Node = DragNode;
			TeArgs.OldParent = OldParent;
			TeArgs.NewParent = DragNode.Parent;
			// NewParent is read after the paste; null means the node now sits at the root.
			NodeMoved(this, TeArgs);
		}

		/// <summary>
		/// Recomputes the drop target only when the cursor has moved. It selects the new parent to
		/// highlight it, arms the auto-expand timer for a collapsed parent, moves the drag image,
		/// and repaints.
		/// </summary>
		private void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (!e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
			{
				e.Effect = DragDropEffects.None;
				return;
			}

			if ((m_LastCursorPosition.X == e.X) && (m_LastCursorPosition.Y == e.Y))
				return;

			m_LastCursorPosition.X = e.X;
			m_LastCursorPosition.Y = e.Y;

			// Store
			TreeNode DropToPrev = DropToParent;
			TreeNode DropAfterPrev = DropAfterSibling;

			// Get current drop target
			CalculateDropTarget();

			Point MousePos = PointToClient(Cursor.Position);

			// Highlight new target
			if (((DropToPrev != DropToParent) || (DropAfterPrev != DropAfterSibling)))
				SelectedNode = DropToParent;

			// Expand drop parent forlder
			if (DropToParent != null)
			{
				// The folder opens only if it is still the target when the 1000 ms timer fires;
				// see OnExpandDropToParent.
				if (!DropToParent.IsExpanded)
				{
					DropToParentExpand = DropToParent;
					ExandDropParentTimer.Enabled = true;
				}
			}

			Point NewLocation = new Point(MousePos.X - m_DragImageCtrl.m_CursorOffset.Width, MousePos.Y - m_DragImageCtrl.m_CursorOffset.Height);
			// The cursor offset recorded at drag start keeps the grabbed point under the mouse.
			m_DragImageCtrl.Location = NewLocation;

			// Update flushes pending paints first; Invalidate then queues a full repaint so
			// CustomPaint redraws the drop line.
			Update();
			Invalidate();
		}

		/// <summary>
		/// Leaving the control starts the 200 ms scroll timer, which scrolls while the cursor stays
		/// above or below the tree, and hides the drag image and drop line.
		/// </summary>
		private void OnDragLeave(object sender, EventArgs e)
		{
			DragScrollTimer.Enabled = true;
			m_DragImageCtrl.Visible = false;

			PaintDropPlaceLine = false;
		}

		private void OnFeedback(object sender, GiveFeedbackEventArgs e)
		{
			// Set the custom mouse cursor based upon the effect.
			e.UseDefaultCursors = false;
			if ((e.Effect & DragDropEffects.Move) == DragDropEffects.Move)
				Cursor.Current = Cursors.Arrow;
			else
				Cursor.Current = Cursors.No;
		}

		/// <summary>
		/// Each tick scrolls by at most one row toward the cursor; once the cursor is back within
		/// the tree's vertical span, the timer stops itself.
		/// </summary>
		private void OnDragScrollTimer(object sender, EventArgs e)
		{
			// Get client coordinates
			Rectangle RealWindow = RectangleToScreen(ClientRectangle);

			if (Cursor.Position.Y < RealWindow.Top)
			{
				TreeNode PrevVisNode = TopNode.PrevVisibleNode;
				if (PrevVisNode != null)
					PrevVisNode.EnsureVisible();
			}
			else if (Cursor.Position.Y > RealWindow.Bottom)
			{
				// Scans visible nodes from the top for the first one reaching past the client
				// bottom and reveals it.
				for (TreeNode TempNode = TopNode; TempNode != null; TempNode = TempNode.NextVisibleNode)
				{
					if (TempNode.Bounds.Bottom > ClientRectangle.Bottom)
					{
						TempNode.EnsureVisible();
						break;
					}
				}
			}
			else
			{
				DragScrollTimer.Enabled = false;
			}
		}

		/// <summary>
		/// Any action other than Continue, whether a drop or a cancel, ends the drag state and
		/// repaints without the line.
		/// </summary>
		private void OnContinueDrag(object sender, System.Windows.Forms.QueryContinueDragEventArgs e)
		{
			if (e.Action != DragAction.Continue)
			{
				m_DragImageCtrl.Visible = false;
				InsideDrad = false;
				DragScrollTimer.Enabled = false;
				Invalidate();
			}
		}

		/// <summary>
		/// Sets DropToParent (null means the root) and DropAfterSibling (null means the first
		/// position) from the cursor. It also sets PaintDropPlaceLine, which is off only when
		/// dropping into a folder whose last child is missing or not visible.
		/// </summary>
		private void CalculateDropTarget()
		{
			Point MousePos = PointToClient(Cursor.Position);
			TreeNode TargetNode = GetNodeAt(MousePos);

			PaintDropPlaceLine = true;

			if (TargetNode != null)
			{
				// - nodes:
				if (((FavTreeNodeData)TargetNode.Tag).NodeType == FavNodeType.InternetShortcutHttp ||
					((FavTreeNodeData)TargetNode.Tag).NodeType == FavNodeType.InternetShortcutFpt ||
					((FavTreeNodeData)TargetNode.Tag).NodeType == FavNodeType.LocalShortcutFile ||
					((FavTreeNodeData)TargetNode.Tag).NodeType == FavNodeType.Unknown)
				{
					DropToParent = TargetNode.Parent;
					// Upper half goes before the target, lower half after it; with an 18 px row, a
					// cursor 5 px below the top gives 5 < 9, so the node goes after the previous
					// sibling, or first when there is none.
					if ((MousePos.Y - TargetNode.Bounds.Top) < (TargetNode.Bounds.Height / 2))
						DropAfterSibling = TargetNode.PrevNode;
					else
						DropAfterSibling = TargetNode;
					return;
				}

				// + node:
				if (!TargetNode.IsExpanded)
				{
					// Within 3 px of a collapsed folder's bottom, the drop goes after the folder
					// as its sibling instead of into it.
					if ((TargetNode.Bounds.Bottom - MousePos.Y) < 3)
					{
						// Drop AFTER by parent
						DropToParent = TargetNode.Parent;
						DropAfterSibling = TargetNode;
						return;
					}
				}

				// Drop INTO:
				DropToParent = TargetNode;
				// Dropping into a folder appends after its current last child.
				DropAfterSibling = TargetNode.LastNode;
				PaintDropPlaceLine = DropAfterSibling != null ? DropAfterSibling.IsVisible : false;
				return;
			}


			// - empty space then find first upper node
			do
			{
				// Over empty space the cursor point walks up a pixel at a time to the nearest row
				// above, and the node becomes that row's sibling in the row's own parent.
				MousePos.Y -= 1;
				DropAfterSibling = GetNodeAt(MousePos);
				if (DropAfterSibling != null)
					break;
			}
			while (MousePos.Y > 0);
			if (DropAfterSibling != null)
			{
				DropToParent = DropAfterSibling.Parent;
				return;
			}

			// Nothing above, such as an empty tree, means the root with DropAfterSibling null, so
			// the line is drawn at the top.
			DropToParent = null;						// move to root
		}

		/// <summary>
		/// Expands only when the target has not changed since the timer was armed; the timer is
		/// then stopped either way.
		/// </summary>
		private void OnExpandDropToParent(object sender, EventArgs e)
		{
			if (DropToParentExpand == DropToParent)
				DropToParentExpand.Expand();

			ExandDropParentTimer.Enabled = false;
		}

		#endregion Drag & Drop Support


		#region Private Members

		/// <summary>
		/// Switching the font marks inactive service with italic text; Invalidate repaints the rows
		/// in it.
		/// </summary>
		public void ForceRefresh(Boolean ServiceActive)
		{
			if (ServiceActive)
				Font = NormalFont;
			else
				Font = InactiveFont;

			Invalidate();
		}

		#endregion Private Members


		#region Interface Definition and Execution

		/// <summary>
		/// components owns the timers and image lists created in InitializeComponent.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// OwnerDrawAll sends every row to OnDrawNode. The drag scroll timer ticks every 200 ms,
		/// and the drop-parent expand timer fires after 1000 ms. The handlers wired at the end
		/// connect the tree's events to the methods above.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FavTree));
			this.DragScrollTimer = new System.Windows.Forms.Timer(this.components);
			this.ExandDropParentTimer = new System.Windows.Forms.Timer(this.components);
			this.imageListDrag = new System.Windows.Forms.ImageList(this.components);
			this.imageListNodes = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// DragScrollTimer
			// 
			this.DragScrollTimer.Interval = 200;
			this.DragScrollTimer.Tick += new System.EventHandler(this.OnDragScrollTimer);
			// 
			// ExandDropParentTimer
			// 
			this.ExandDropParentTimer.Interval = 1000;
			this.ExandDropParentTimer.Tick += new System.EventHandler(this.OnExpandDropToParent);
			// 
			// imageListDrag
			// 
			this.imageListDrag.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageListDrag.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListDrag.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imageListNodes
			// 
			this.imageListNodes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListNodes.ImageStream")));
			this.imageListNodes.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListNodes.Images.SetKeyName(0, "DefaultItem.ico");
			this.imageListNodes.Images.SetKeyName(1, "FolderOpened.ico");
			this.imageListNodes.Images.SetKeyName(2, "FolderClosed.ico");
			this.imageListNodes.Images.SetKeyName(3, "FtpItem.ico");
			this.AllowDrop = true;
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
			this.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.FullRowSelect = true;
			this.ImageIndex = 0;
			this.ImageList = this.imageListNodes;
			this.ItemHeight = 18;
			this.LineColor = System.Drawing.Color.Black;
			this.SelectedImageIndex = 0;
			this.ShowLines = false;
			this.ShowNodeToolTips = true;
			this.ShowPlusMinus = false;
			this.ShowRootLines = false;
			this.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeDoubleClick);
			this.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.OnContinueDrag);
			this.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.OnFeedback);
			this.DragLeave += new System.EventHandler(this.OnDragLeave);
			this.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.OnDrawNode);
			this.Resize += new System.EventHandler(this.OnResize);
			this.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.OnAfterLabelEdit);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
			this.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeClick);
			this.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnItemDrag);
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
			this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer DragScrollTimer;
		private System.Windows.Forms.Timer ExandDropParentTimer;
		private System.Windows.Forms.ImageList imageListDrag;
		private System.Windows.Forms.ImageList imageListNodes;

		#endregion Interface Definition and Execution

		#region Drawing and Drag State

		private System.Drawing.Drawing2D.PathGradientBrush FolCenterBrush;
		private System.Drawing.Drawing2D.PathGradientBrush FolCenterHighlightBrush;
		private System.Drawing.Drawing2D.PathGradientBrush FolRightBrush;
		private System.Drawing.Drawing2D.PathGradientBrush FolRightHighlightBrush;
		/// <summary>
		/// True from ItemDrag until QueryContinueDrag reports the drag has ended; together with
		/// PaintDropPlaceLine it makes CustomPaint draw the drop line.
		/// </summary>
		private bool InsideDrad = false;
		private System.Windows.Forms.TreeNode DropToParent;
		private System.Windows.Forms.TreeNode DropAfterSibling;
		/// <summary>
		/// Set by CalculateDropTarget and cleared by OnDragLeave.
		/// </summary>
		private bool PaintDropPlaceLine = false;
		/// <summary>
		/// The collapsed folder armed for auto-expand by OnDragOver.
		/// </summary>
		private System.Windows.Forms.TreeNode DropToParentExpand;

		#endregion Drawing and Drag State
	}
}
