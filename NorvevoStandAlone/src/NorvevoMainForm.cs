/*
 * The main window of the stand-alone program: the favorites panel fills it, and a
 * notification-area icon offers Pause, Resume and Exit. Two WinForms timers tick on the UI thread:
 * one polls the queued alerts every two seconds and shows them as balloon tips, the other repeats
 * the licence check every hour and closes the form when it fails. Pause and Resume switch the
 * watching in the panel and rewrite both the window title and the icon text. Closing hides the
 * icon and stops both timers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FavBush;
using FavCommonData;
using FavUIControl;
using GarbeZa;

namespace NorvevoStandAlone
{
    /// <summary>
    /// The service window. Its title is what SystemData.IsServiceActive and IsServicePaused look
    /// for, so it changes while watching is paused. It hosts the favorites panel, shows the
    /// watcher's alerts from the notification icon, and ends the program when the licence check
    /// at runtime fails.
    /// </summary>
    public class NorvevoMainForm : Form
    {
        private FavUiCtrl FavoritesPanel = new FavUiCtrl();
        private NotifyIcon TrayIcon = new NotifyIcon();
        private ContextMenuStrip TrayMenu = new ContextMenuStrip();
        /// <summary>
        /// Exactly one of these two menu items is enabled at a time, following whether watching is
        /// paused.
        /// </summary>
        private ToolStripMenuItem PauseMenuItem;
        private ToolStripMenuItem ResumeMenuItem;
        private Timer ToastTimer = new Timer();
        private Timer LicenceTimer = new Timer();
        /// <summary>
        /// The last toast shown; a balloon click opens this one's address, and it stays set after
        /// the balloon closes.
        /// </summary>
        private ToastData ShownToast;

        /// <summary>
        /// PatchedNow is true on the run that made the one-time browser set-up.
        /// </summary>
        public NorvevoMainForm(bool PatchedNow)
        {
            SuspendLayout();
            FavoritesPanel.Dock = DockStyle.Fill;
            Controls.Add(FavoritesPanel);
            ClientSize = new Size(316, 672);
            Text = SystemData.ProgramTitle + " " + SystemData.Version;
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);

            PauseMenuItem = new ToolStripMenuItem("Pause", null, new EventHandler(OnPause));
            ResumeMenuItem = new ToolStripMenuItem("Resume", null, new EventHandler(OnResume));
            // Only Pause is offered at start.
            ResumeMenuItem.Enabled = false;
            TrayMenu.Items.AddRange(new ToolStripItem[] { PauseMenuItem, ResumeMenuItem, new ToolStripSeparator(),
                new ToolStripMenuItem("Exit", null, new EventHandler(OnExit)) });
            TrayIcon.ContextMenuStrip = TrayMenu;
            TrayIcon.Icon = SystemIcons.Application;
            TrayIcon.Text = Text;
            TrayIcon.Visible = true;
            TrayIcon.DoubleClick += new EventHandler(OnShowWindow);
            TrayIcon.BalloonTipClicked += new EventHandler(OnToastClicked);

            // The watcher queues alerts from its own thread; they are shown one at a time.
            ToastTimer.Interval = 2000;
            ToastTimer.Tick += new EventHandler(OnToastTimer);
            ToastTimer.Start();

            // One hour in milliseconds: 60 * 60 * 1000 = 3600000.
            LicenceTimer.Interval = 60 * 60 * 1000;
            LicenceTimer.Tick += new EventHandler(OnLicenceTimer);
            LicenceTimer.Start();
        }

        private void OnPause(object sender, EventArgs e)
        {
            FavoritesPanel.PauseWatching();
            // OnResume rebuilds the exact base string, so the two titles must be built the same
            // way for the suffix to come off cleanly.
            Text = SystemData.ProgramTitle + " " + SystemData.Version + " - paused";
            TrayIcon.Text = Text;
            PauseMenuItem.Enabled = false;
            ResumeMenuItem.Enabled = true;
        }

        private void OnResume(object sender, EventArgs e)
        {
            FavoritesPanel.ResumeWatching();
            Text = SystemData.ProgramTitle + " " + SystemData.Version;
            TrayIcon.Text = Text;
            PauseMenuItem.Enabled = true;
            ResumeMenuItem.Enabled = false;
        }

        private void OnExit(object sender, EventArgs e)
        {
            Close();
        }

        private void OnShowWindow(object sender, EventArgs e)
        {
            // Show and the Normal state bring back a hidden or minimised window before Activate
            // brings it to the front.
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        private void OnToastTimer(object sender, EventArgs e)
        {
            // A null toast means nothing is queued; ShownToast then keeps the previous one.
            ToastData Toast = ToastingList.PeakToast();
            if (Toast == null)
                return;
            ShownToast = Toast;
            // 10000 is the timeout in milliseconds asked for the balloon; the system may shorten
            // or lengthen it.
            TrayIcon.ShowBalloonTip(10000, Toast.Title, "This page has changed: " + Toast.Address, ToolTipIcon.Info);
        }

        private void OnToastClicked(object sender, EventArgs e)
        {
            // Guards against a click before any toast has been shown.
            if (ShownToast != null)
                System.Diagnostics.Process.Start("iexplore.exe", ShownToast.Address);
        }

        private void OnLicenceTimer(object sender, EventArgs e)
        {
            // Closing runs OnFormClosed, which hides the icon and stops both timers.
            if (!FavBusher.RecheckLicenceOnRuntime())
                Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The icon is hidden first so it doesn't stay in the notification area after exit, and
            // the timers are stopped so no tick reaches a closing form.
            TrayIcon.Visible = false;
            ToastTimer.Stop();
            LicenceTimer.Stop();
            base.OnFormClosed(e);
        }
    }
}
