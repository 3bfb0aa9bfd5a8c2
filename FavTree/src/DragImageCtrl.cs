using System;
using System.Windows.Forms;
using System.Drawing;
using FavNativeCallsHelper;
using System.Drawing.Imaging;

namespace FavTree
{
	/// <summary>
	/// Summary description for DragIMageCtrl.
	/// </summary>
	public class DragImageCtrl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ImageList m_prvImageList;
		private int m_prvImageIndex;
		private int m_prvIndent;
		private string m_prvText;
		private Color m_prvTextColor;
		private Size m_prvCursorOffset;
		private float m_prvOpacity = 1.0F;


		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public ImageList m_ImageList
		{
			get
			{
				return m_prvImageList;
			}
			set
			{
				m_prvImageList = value;
			}
		}

		public int m_ImageIndex
		{
			get
			{
				return m_prvImageIndex;
			}
			set
			{
				if(value == -1)
				{
					m_prvImageIndex = 0;    //Point to the first image
				}
				else
				m_prvImageIndex = value;
			}
		}

		public int m_Indent
		{
			get
			{
				return m_prvIndent;
			}
			set
			{
				m_prvIndent = value;
			}
		}

		public string m_Text
		{
			get
			{
				return m_prvText;
			}
			set
			{
				m_prvText = value;
			}
		}

		public Color m_TextColor
		{
			get
			{
				return m_prvTextColor;
			}
			set
			{
				m_prvTextColor = value;
			}
		}

		public Size m_CursorOffset
		{
			get
			{
				return m_prvCursorOffset;
			}
			set
			{
				m_prvCursorOffset = value;
			}
		}

		public float m_Opacity
		{
			get
			{
				return m_prvOpacity;
			}
			set
			{
				m_prvOpacity = value;
			}
		}
		private void CustomDraw()
		{
			try
			{
				// Renders the icon and caption into an off-screen bitmap first, then copies it to
				// the screen in one call. Any exception is swallowed, so a paint that fails
				// partway also skips ValidateRect.
				Graphics gr = this.CreateGraphics();

				Bitmap bmp = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height, gr);
				Graphics memgr = Graphics.FromImage(bmp);
				m_ImageList.Draw(memgr,0,0,m_ImageIndex);

				// Adjust the rectangle (since we want to start drawing the text alittle to the right of the image)
				Rectangle TargetRectangle = this.ClientRectangle;
				TargetRectangle.Width = TargetRectangle.Width - m_prvIndent;
				// Moves the caption right of the icon and narrows it by the same amount so the
				// right edge stays put. With the default 206 px width and an indent of 18, the
				// text box becomes x=18, width 188.
				TargetRectangle.Offset(m_prvIndent,0);

				// Calculate opacity by user control
				float fBrushOpacity = 255 * m_prvOpacity;

				// Create the opacity brush
				SolidBrush OBrush = new SolidBrush(Color.FromArgb((byte)fBrushOpacity, m_prvTextColor));

				// Create custom string fromat
				StringFormat sf = new StringFormat();
				// LineLimit shows only whole lines in the 18 px height, and EllipsisCharacter
				// marks a caption that does not fit.
				sf.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.LineLimit;
				sf.Trimming = StringTrimming.EllipsisCharacter;

				// Draw the given text Text
				memgr.DrawString(m_prvText, this.Font, OBrush, TargetRectangle, sf);

				//Draw the image
				ImageAttributes imageAttr = new ImageAttributes();
				// The same opacity value also sets the gamma applied to the composed bitmap.
				imageAttr.SetGamma(m_prvOpacity, ColorAdjustType.Bitmap);
				gr.DrawImage(bmp, ClientRectangle, 0, 0, ClientRectangle.Width, ClientRectangle.Height, GraphicsUnit.Pixel, imageAttr);

				// Release resources
				memgr.Dispose();
				gr.Dispose();
				bmp.Dispose();
				OBrush.Dispose();
				sf.Dispose();
				imageAttr.Dispose();

				// Just to be sure that no images are left under our drag-n-drop image
				NativeCallsHelper.RECT r = new NativeCallsHelper.RECT();
				r.left = ClientRectangle.Left;
				r.top = ClientRectangle.Top;
				r.right = ClientRectangle.Right;
				r.bottom = ClientRectangle.Bottom;

				// WM_PAINT is handled here without BeginPaint/EndPaint, so the area must be
				// validated or Windows keeps posting WM_PAINT.
				NativeCallsHelper.ValidateRect(this.Handle, r);
			}
			catch(Exception)
			{
			}
		}

		#region Windows Form Designer generated code
		public DragImageCtrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			// Opaque stops WinForms painting a background; CustomDraw covers the whole client
			// area.
			this.SetStyle(ControlStyles.Opaque, true);
		
		}
		protected override void WndProc(ref Message m)
		{
			
			switch(m.Msg)
			{
				// 0xf is WM_PAINT and 0x14 is WM_ERASEBKGND. The erase message is dropped so the
				// background is never wiped under the image.
				case 0xf:
					CustomDraw();
					break;
				case 0x14:
					break;
				default:
					base.WndProc (ref m);
				break;
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// DragImageCtrl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Enabled = false;
			this.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
			this.Name = "DragImageCtrl";
			this.Size = new System.Drawing.Size(206, 18);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
