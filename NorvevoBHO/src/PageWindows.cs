using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using BelreRo;

namespace NorvevoBHO
{
    /// <summary>
    /// A borderless window inside the browser's page view, placed in the view's coordinates.
    /// </summary>
    public class PageChildForm : Form
    {
        private const int WS_CHILD = 0x40000000;
        private IntPtr PageView;

        public PageChildForm(IntPtr Parent)
        {
            PageView = Parent;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(400, 60);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams Params = base.CreateParams;
                Params.Parent = PageView;
                Params.Style |= WS_CHILD;
                return Params;
            }
        }
    }

    /// <summary>
    /// The shadow drawn under the processing window.
    /// </summary>
    public class ConfirmWindowShadow : PageChildForm
    {
        public ConfirmWindowShadow(IntPtr Parent)
            : base(Parent)
        {
            BackColor = Color.DimGray;
        }
    }

    /// <summary>
    /// Tells the user the page is being processed; says so when no news is found, with a button
    /// that closes it and its shadow. Ready is set once it shows.
    /// </summary>
    public class ConfirmWindowForm : PageChildForm
    {
        public Label ConfirmLabel = new Label();
        public Button CloseButton = new Button();
        public ProgressBar ProgressAnimation = new ProgressBar();
        private AutoResetEvent Ready;
        private ConfirmWindowShadow Shadow;

        public ConfirmWindowForm(IntPtr Parent, AutoResetEvent ReadyEvent, ConfirmWindowShadow WindowShadow)
            : base(Parent)
        {
            Ready = ReadyEvent;
            Shadow = WindowShadow;
            BackColor = Color.Cornsilk;
            Font = new Font("Tahoma", 11F, FontStyle.Regular, GraphicsUnit.Pixel);

            ConfirmLabel.AutoSize = true;
            ConfirmLabel.Location = new Point(60, 10);
            ProgressAnimation.Style = ProgressBarStyle.Marquee;
            ProgressAnimation.Location = new Point(100, 32);
            ProgressAnimation.Size = new Size(200, 14);
            CloseButton.Text = "Close";
            CloseButton.Location = new Point(162, 30);
            CloseButton.Visible = false;
            CloseButton.Click += new EventHandler(OnCloseButton);
            Controls.AddRange(new Control[] { ConfirmLabel, ProgressAnimation, CloseButton });
            Shown += new EventHandler(OnShown);
        }

        private void OnShown(object sender, EventArgs e)
        {
            Ready.Set();
        }

        private void OnCloseButton(object sender, EventArgs e)
        {
            Shadow.Close();
            Close();
        }
    }

    /// <summary>
    /// Only gives the helper object's polling thread a window on the page's thread to invoke on.
    /// </summary>
    public class ResetNewsMarksInvokerForm : Form
    {
        public ResetNewsMarksInvokerForm()
        {
            CreateHandle();
        }
    }

    /// <summary>
    /// Steps through the marked news of the page: scrolls each one into view and puts the locator
    /// box on it. Closing it hides the locator.
    /// </summary>
    public class LocateNewsForm : Form
    {
        private HtmlElement PageBody;
        private HtmlElement Locator;
        private string LocatorStyle;
        private MelronoFeedAutoProcessor Processor;
        private int Current = -1;
        private Label PositionLabel = new Label();

        public LocateNewsForm(HtmlElement Body, HtmlElement NewsLocator, MelronoFeedAutoProcessor AutoProcessor)
        {
            PageBody = Body;
            Locator = NewsLocator;
            LocatorStyle = NewsLocator.Style;
            Processor = AutoProcessor;

            Button PreviousButton = new Button();
            PreviousButton.Text = "< Previous";
            PreviousButton.Location = new Point(8, 8);
            PreviousButton.Click += delegate { ShowNews(Current - 1); };
            Button NextButton = new Button();
            NextButton.Text = "Next >";
            NextButton.Location = new Point(88, 8);
            NextButton.Click += delegate { ShowNews(Current + 1); };
            PositionLabel.Location = new Point(172, 12);
            PositionLabel.Size = new Size(90, 20);
            Controls.AddRange(new Control[] { PreviousButton, NextButton, PositionLabel });

            ClientSize = new Size(270, 40);
            Font = new Font("Tahoma", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            Text = "Locate News";
            Shown += delegate { ShowNews(0); };
            FormClosed += delegate { Locator.Style = LocatorStyle; };
        }

        /// <summary>
        /// The news are visited in a ring: after the last comes the first.
        /// </summary>
        private void ShowNews(int Index)
        {
            int Count = Processor.NewsMarkers.Count;
            if (Count == 0)
                return;
            Current = (Index + Count) % Count;
            Rectangle Mark = Processor.NewsMarkers[Current].TopBorder.OffsetRectangle;
            PageBody.ScrollTop = Math.Max(0, Mark.Top - 60);
            PageBody.ScrollLeft = Math.Max(0, Mark.Left - 20);
            string Position = "News " + (Current + 1) + " of " + Count;
            Locator.InnerText = Position;
            // Later declarations win, so the locator shows at the mark.
            Locator.Style = LocatorStyle + "; display: block; left: " + Mark.Left + "px; top: " + Math.Max(0, Mark.Top - 34) + "px";
            PositionLabel.Text = Position;
        }
    }
}
