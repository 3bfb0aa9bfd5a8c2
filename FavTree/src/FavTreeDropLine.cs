using System.Drawing;

namespace FavTree
{
	public partial class FavTree
	{
		/// <summary>
		/// Returns a copy of the rendered window with the drop place line drawn across it. Y and
		/// Indent are client coordinates; Offset is where the window bitmap is drawn relative to
		/// the client area, so it is taken off to reach bitmap coordinates.
		/// </summary>
		private Bitmap DrawLineToBitmap(Bitmap Source, int Y, Point Offset, int Indent)
		{
			Bitmap Dest = new Bitmap(Source);
			Graphics Graph = Graphics.FromImage(Dest);
			int LineY = Y - Offset.Y;
			Pen LinePen = new Pen(TextHighlightColor, 2);
			Graph.DrawLine(LinePen, Indent - Offset.X, LineY, ClientRectangle.Right - Offset.X, LineY);
			LinePen.Dispose();
			Graph.Dispose();
			return Dest;
		}
	}
}
