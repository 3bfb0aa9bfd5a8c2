/*
 * Implements a small toolbar button that paints itself and forwards clicks to a menu item. WndProc
 * draws it on WM_PAINT (0xf): an outline that depends on m_ButtonStatus, then the normal or
 * disabled icon, chosen by whether AssociatedMenuItem is enabled. The mouse handlers move
 * m_ButtonStatus between up, focused and down, then invalidate the parent so the button is
 * repainted. AssociatedMenuItem must be set before the button is painted or entered, pressed or
 * released, because those paths read its Enabled property directly.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using FavNativeCallsHelper;


namespace FavTree
{
	/// <summary>
	/// Summary description for FavButton.
	/// </summary>
	public class FavButton : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip toolTip1;

		private System.Drawing.Icon m_Image;
		private System.Drawing.Icon m_DisabledImage;

		private int m_ID;
		private string m_ToolTipText;
		private ToolStripItem m_AssociatedMenuItem;

		/// <summary>
		/// Starts as ButtonUp, the enum's zero value, and is read only by the paint branch of
		/// WndProc.
		/// </summary>
		private FavButtonStatus m_ButtonStatus;

		private enum FavButtonStatus: int
		{
			ButtonUp = 0,
			ButtonFocused = 1,
			ButtonDown = 2
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

	
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// toolTip1
			// 
			this.toolTip1.AutomaticDelay = 200;
			this.toolTip1.ShowAlways = true;
			// 
			// FavButton
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Cursor = System.Windows.Forms.Cursors.Hand;
			this.DoubleBuffered = true;
			this.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
			this.Name = "FavButton";
			this.Size = new System.Drawing.Size(18, 18);
			this.MouseLeave += new System.EventHandler(this.OnMouseLeave);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
			this.MouseEnter += new System.EventHandler(this.OnMouseEnter);
			this.ResumeLayout(false);
		}

		[Category("Appearance"), Description("Button image")]
		public System.Drawing.Icon Image
		{
			get
			{
				return m_Image;
			}
			set
			{
				m_Image = value;

				this.Invalidate();
			}
		}

		[Category("Appearance"), Description("Disabled button image")]
		public System.Drawing.Icon DisabledImage
		{
			get
			{
				return m_DisabledImage;
			}
			set
			{
				m_DisabledImage = value;

				this.Invalidate();
			}
		}

		[Category("Design"), Description("Button ID")]
		public int ID
		{
			get
			{
				return m_ID;
			}
			set
			{
				m_ID = value;
			}
		}

		[Category("Appearance"), Description("ToolTip Text")]
		public string ToolTipText
		{
			get
			{
				return m_ToolTipText;
			}
			set
			{
				m_ToolTipText = value;

				toolTip1.SetToolTip(this, m_ToolTipText);
			}
		}

		[Browsable(false)]
		public ToolStripItem AssociatedMenuItem
		{
			get => m_AssociatedMenuItem;
			set => m_AssociatedMenuItem = value;
		}

		public FavButton()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			this.SetStyle(ControlStyles.Opaque, true);
		}
		/// <summary>
		/// WM_PAINT is drawn here with CreateGraphics instead of going through OnPaint.
		/// WM_ERASEBKGND (0x14) is swallowed so the background is never erased, and all other
		/// messages go to the base class.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			switch(m.Msg)
			{
				case 0xf:
				{
					Graphics gr = this.CreateGraphics();
					Rectangle GraphRect = this.ClientRectangle;
					// Keeps the outline inside the client area. For the default 18x18 size the
					// rectangle becomes 17x15 at (0,1), so its edges cover x from 0 to 17 and y
					// from 1 to 16.
					GraphRect.Width = GraphRect.Width - 1;
					GraphRect.Y = GraphRect.Y + 1;
					GraphRect.Height = GraphRect.Height - 3;
					{
						switch (m_ButtonStatus)
						{
							case FavButtonStatus.ButtonFocused:
							{
								gr.DrawRectangle(Pens.DarkBlue, GraphRect);
								break;
							}
							case FavButtonStatus.ButtonDown:
							{
								Pen orangepen = new Pen(Color.FromArgb(254, 105, 24));
								gr.DrawRectangle(orangepen, GraphRect);
								orangepen.Dispose();
								break;
							}
							case FavButtonStatus.ButtonUp:
							{
								break;
							}
						}
					}
					if(m_AssociatedMenuItem.Enabled)
					{
						{
							if(m_Image != null)
							{
								// Icons are drawn at (1,1), just inside the outline.
								gr.DrawIcon(m_Image, 1, 1);
							}
						}
					}
					else
					{
						if(m_DisabledImage != null)
						{
							gr.DrawIcon(m_DisabledImage, 1, 1);
						}
					}
					gr.Dispose();
					
					// Mark the client area as painted
					NativeCallsHelper.RECT r = new NativeCallsHelper.RECT();
					r.left = ClientRectangle.Left;
					r.top = ClientRectangle.Top;
					r.right = ClientRectangle.Right;
					r.bottom = ClientRectangle.Bottom;
					// Because the base WndProc is skipped for this message, the area is validated
					// here; otherwise Windows would keep sending WM_PAINT for it.
					NativeCallsHelper.ValidateRect(this.Handle, r);
					break;
				}
				case 0x14:
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}



		private void OnMouseEnter(System.Object sender, System.EventArgs e)
		{
			if(m_AssociatedMenuItem.Enabled)
			{
				Cursor = Cursors.Hand;
				m_ButtonStatus = FavButtonStatus.ButtonFocused;
				this.Parent.Invalidate();
			}
			else
			{
				Cursor = Cursors.Default;
			}
		}

		private void OnMouseLeave(System.Object sender, System.EventArgs e)
		{
			// Runs whether or not the menu item is enabled, so any focused or pressed state is
			// cleared and the tooltip is hidden.
			toolTip1.Hide(this);
			m_ButtonStatus = FavButtonStatus.ButtonUp;
			this.Parent.Invalidate();
		}
		private void OnMouseDown(System.Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(m_AssociatedMenuItem.Enabled)
			{
				if(e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					// Only a left press on an enabled item shows the pressed outline.
					m_ButtonStatus = FavButtonStatus.ButtonDown;
					this.Parent.Invalidate();
				}
			}
		}
		private void OnMouseUp(System.Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(m_AssociatedMenuItem.Enabled)
			{
				// A press released outside the button runs nothing; OnMouseLeave clears its state.
				if(e.Button == System.Windows.Forms.MouseButtons.Left && ClientRectangle.Contains(e.Location))
				{
					m_ButtonStatus = FavButtonStatus.ButtonFocused;
					// Runs the menu item's Click handlers, so the button and the menu item perform
					// the same action.
					m_AssociatedMenuItem.PerformClick();
					this.Parent.Invalidate();
				}
			}
		}
	}
}
