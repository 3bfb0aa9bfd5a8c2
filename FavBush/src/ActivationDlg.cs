/*
 * Takes a 36-character activation code and checks it against a web server in two steps, showing a
 * wait, check or cross icon for each step. The Activate click locks the inputs and starts a worker
 * thread running ActivationProc. ActivationProc first probes the server with TestConnection, then
 * sends the installation ID and key with ValidateActivation. Each outcome is reported by an On...
 * method that re-invokes itself on the UI thread before touching controls. Only a successful
 * validation sets ActivationResult, which OnClose turns into DialogResult.OK for the caller.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Diagnostics;
using System.Management;
using System.Security;

namespace FavBush
{
    public class ActivationDlg : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label4;
        private TextBox ActivationKeyBox;
        private Button ActivateBt;
        private Label ActivationProcessLbl;
        private Label ConnectingLbl;
        private Label ActivationLbl;
        private PictureBox ConnectingOk;
        private PictureBox ValidationOk;
        private PictureBox ConnectionFail;
        private PictureBox ActivationFail;
        private Label ResultConfirmation1;
        private Label ResultConfirmation2;
        private Button CloseBtn;
        private PictureBox WaitConnection;
        private PictureBox WaitValidation;
        private LinkLabel linkLabel1;

        /// <summary>
        /// Set only in OnValidationOk, on the UI thread, and read by OnClose to choose the dialog
        /// result; it stays false after any connection or validation failure.
        /// </summary>
        private bool	ActivationResult;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Every status label and icon starts hidden. Each row's OK, fail and wait icons sit on the
        /// same spot, so the result methods swap one for another by toggling Visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label4 = new Label();
            this.ActivationKeyBox = new TextBox();
            this.ActivateBt = new Button();
            this.ActivationProcessLbl = new Label();
            this.ConnectingLbl = new Label();
            this.ActivationLbl = new Label();
            this.ConnectingOk = new PictureBox();
            this.ValidationOk = new PictureBox();
            this.ConnectionFail = new PictureBox();
            this.ActivationFail = new PictureBox();
            this.ResultConfirmation1 = new Label();
            this.ResultConfirmation2 = new Label();
            this.CloseBtn = new Button();
            this.WaitConnection = new PictureBox();
            this.WaitValidation = new PictureBox();
            this.linkLabel1 = new LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.ConnectingOk)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ValidationOk)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ConnectionFail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ActivationFail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.WaitConnection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.WaitValidation)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            this.label1.ForeColor = SystemColors.HotTrack;
            this.label1.Location = new Point(14, 81);
            this.label1.Name = "label1";
            this.label1.Size = new Size(147, 14);
            this.label1.TabIndex = 5;
            this.label1.Text = "To obtain activation code";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            this.label4.ForeColor = SystemColors.HotTrack;
            this.label4.Location = new Point(14, 110);
            this.label4.Name = "label4";
            this.label4.Size = new Size(153, 14);
            this.label4.TabIndex = 8;
            this.label4.Text = "Insert the activation code:";
            // 
            // ActivationKeyBox
            // 
            this.ActivationKeyBox.Location = new Point(17, 127);
            this.ActivationKeyBox.Name = "ActivationKeyBox";
            this.ActivationKeyBox.Size = new Size(250, 21);
            this.ActivationKeyBox.TabIndex = 9;
            // 
            // ActivateBt
            // 
            this.ActivateBt.Font = new Font("Tahoma", 11F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(0)));
            this.ActivateBt.Location = new Point(273, 127);
            this.ActivateBt.Name = "ActivateBt";
            this.ActivateBt.Size = new Size(75, 23);
            this.ActivateBt.TabIndex = 10;
            this.ActivateBt.Text = "Activate";
            this.ActivateBt.UseVisualStyleBackColor = true;
            this.ActivateBt.Click += new EventHandler(this.OnActivate);
            // 
            // ActivationProcessLbl
            // 
            this.ActivationProcessLbl.AutoSize = true;
            this.ActivationProcessLbl.Font = new Font("Tahoma", 13F, FontStyle.Underline, GraphicsUnit.Pixel, ((byte)(0)));
            this.ActivationProcessLbl.ForeColor = SystemColors.HotTrack;
            this.ActivationProcessLbl.Location = new Point(14, 168);
            this.ActivationProcessLbl.Name = "ActivationProcessLbl";
            this.ActivationProcessLbl.Size = new Size(115, 16);
            this.ActivationProcessLbl.TabIndex = 12;
            this.ActivationProcessLbl.Text = "Activattion process";
            this.ActivationProcessLbl.Visible = false;
            // 
            // ConnectingLbl
            // 
            this.ConnectingLbl.AutoSize = true;
            this.ConnectingLbl.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            this.ConnectingLbl.ForeColor = SystemColors.HotTrack;
            this.ConnectingLbl.Location = new Point(14, 199);
            this.ConnectingLbl.Name = "ConnectingLbl";
            this.ConnectingLbl.Size = new Size(122, 14);
            this.ConnectingLbl.TabIndex = 13;
            this.ConnectingLbl.Text = "Connecting to server";
            this.ConnectingLbl.Visible = false;
            // 
            // ActivationLbl
            // 
            this.ActivationLbl.AutoSize = true;
            this.ActivationLbl.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            this.ActivationLbl.ForeColor = SystemColors.HotTrack;
            this.ActivationLbl.Location = new Point(14, 221);
            this.ActivationLbl.Name = "ActivationLbl";
            this.ActivationLbl.Size = new Size(115, 14);
            this.ActivationLbl.TabIndex = 14;
            this.ActivationLbl.Text = "Activation validation";
            this.ActivationLbl.Visible = false;
            // 
            // ConnectingOk
            // 
            this.ConnectingOk.Image = global::FavBush.Properties.Resources.GreenV;
            this.ConnectingOk.Location = new Point(302, 201);
            this.ConnectingOk.Name = "ConnectingOk";
            this.ConnectingOk.Size = new Size(12, 12);
            this.ConnectingOk.TabIndex = 15;
            this.ConnectingOk.TabStop = false;
            this.ConnectingOk.Visible = false;
            // 
            // ValidationOk
            // 
            this.ValidationOk.Image = global::FavBush.Properties.Resources.GreenV;
            this.ValidationOk.Location = new Point(302, 223);
            this.ValidationOk.Name = "ValidationOk";
            this.ValidationOk.Size = new Size(12, 12);
            this.ValidationOk.TabIndex = 16;
            this.ValidationOk.TabStop = false;
            this.ValidationOk.Visible = false;
            // 
            // ConnectionFail
            // 
            this.ConnectionFail.Image = global::FavBush.Properties.Resources.RedX;
            this.ConnectionFail.Location = new Point(302, 201);
            this.ConnectionFail.Name = "ConnectionFail";
            this.ConnectionFail.Size = new Size(12, 12);
            this.ConnectionFail.TabIndex = 17;
            this.ConnectionFail.TabStop = false;
            this.ConnectionFail.Visible = false;
            // 
            // ActivationFail
            // 
            this.ActivationFail.Image = global::FavBush.Properties.Resources.RedX;
            this.ActivationFail.Location = new Point(302, 223);
            this.ActivationFail.Name = "ActivationFail";
            this.ActivationFail.Size = new Size(12, 12);
            this.ActivationFail.TabIndex = 18;
            this.ActivationFail.TabStop = false;
            this.ActivationFail.Visible = false;
            // 
            // ResultConfirmation1
            // 
            this.ResultConfirmation1.AutoSize = true;
            this.ResultConfirmation1.Font = new Font("Tahoma", 13F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(0)));
            this.ResultConfirmation1.ForeColor = Color.DarkGreen;
            this.ResultConfirmation1.Location = new Point(14, 262);
            this.ResultConfirmation1.Name = "ResultConfirmation1";
            this.ResultConfirmation1.Size = new Size(118, 16);
            this.ResultConfirmation1.TabIndex = 19;
            this.ResultConfirmation1.Text = "Congradulations!";
            this.ResultConfirmation1.Visible = false;
            // 
            // ResultConfirmation2
            // 
            this.ResultConfirmation2.AutoSize = true;
            this.ResultConfirmation2.Font = new Font("Tahoma", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            this.ResultConfirmation2.ForeColor = Color.DarkGreen;
            this.ResultConfirmation2.Location = new Point(14, 279);
            this.ResultConfirmation2.Name = "ResultConfirmation2";
            this.ResultConfirmation2.Size = new Size(300, 16);
            this.ResultConfirmation2.TabIndex = 20;
            this.ResultConfirmation2.Text = "What’sNewer copy has been successfully activated.";
            this.ResultConfirmation2.Visible = false;
            // 
            // CloseBtn
            // 
            this.CloseBtn.DialogResult = DialogResult.Cancel;
            this.CloseBtn.Location = new Point(143, 323);
            this.CloseBtn.Name = "CloseBtn";
            this.CloseBtn.Size = new Size(75, 23);
            this.CloseBtn.TabIndex = 21;
            this.CloseBtn.Text = "Close";
            this.CloseBtn.UseVisualStyleBackColor = true;
            this.CloseBtn.Click += new EventHandler(this.OnClose);
            // 
            // WaitConnection
            // 
            this.WaitConnection.Image = global::FavBush.Properties.Resources.icon_waitcursor;
            this.WaitConnection.Location = new Point(300, 199);
            this.WaitConnection.Name = "WaitConnection";
            this.WaitConnection.Size = new Size(16, 16);
            this.WaitConnection.TabIndex = 22;
            this.WaitConnection.TabStop = false;
            this.WaitConnection.Visible = false;
            // 
            // WaitValidation
            // 
            this.WaitValidation.Image = global::FavBush.Properties.Resources.icon_waitcursor;
            this.WaitValidation.Location = new Point(300, 221);
            this.WaitValidation.Name = "WaitValidation";
            this.WaitValidation.Size = new Size(16, 16);
            this.WaitValidation.TabIndex = 23;
            this.WaitValidation.TabStop = false;
            this.WaitValidation.Visible = false;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Font = new Font("Tahoma", 12F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(0)));
            this.linkLabel1.Location = new Point(163, 80);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(61, 14);
            this.linkLabel1.TabIndex = 24;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Buy Now";
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnLinkCLicked);
            // 
            // ActivationDlg
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.Cornsilk;
            this.BackgroundImage = global::FavBush.Properties.Resources.LicHardware;
            this.ClientSize = new Size(360, 370);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.WaitConnection);
            this.Controls.Add(this.CloseBtn);
            this.Controls.Add(this.ResultConfirmation2);
            this.Controls.Add(this.ResultConfirmation1);
            this.Controls.Add(this.ConnectionFail);
            this.Controls.Add(this.ConnectingOk);
            this.Controls.Add(this.ActivationLbl);
            this.Controls.Add(this.ConnectingLbl);
            this.Controls.Add(this.ActivationProcessLbl);
            this.Controls.Add(this.ActivateBt);
            this.Controls.Add(this.ActivationKeyBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ValidationOk);
            this.Controls.Add(this.WaitValidation);
            this.Controls.Add(this.ActivationFail);
            this.Font = new Font("Tahoma", 11F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "ActivationDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ActivationDlg";
            ((System.ComponentModel.ISupportInitialize)(this.ConnectingOk)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ValidationOk)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ConnectionFail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ActivationFail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.WaitConnection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.WaitValidation)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public ActivationDlg()
        {
            InitializeComponent();
        }

        private void OnActivate(object sender, EventArgs e)
        {
            // Only the length is checked here, so any 36-character text is sent to the server,
            // which decides validity; a 35-character entry shows the error and changes nothing.
            if (ActivationKeyBox.Text.Length != 36)
            {
                MessageBox.Show("Please enter a valid activation code!", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The key box, Activate and Close stay disabled until a result method re-enables them,
            // so a second worker cannot start and the dialog cannot close mid-request.
            ActivationKeyBox.Enabled = false;
            ActivateBt.Enabled = false;
            ActivationProcessLbl.Visible = true;
            ConnectingLbl.Visible = true;
            WaitConnection.Visible = true;
            CloseBtn.Enabled = false;

            // The requests can block for up to 5 and then 10 seconds, so they run on this thread
            // and the dialog keeps repainting meanwhile.
            Thread t = new Thread(new ThreadStart(this.ActivationProc));
            t.Start();
        }

        private void OnClose(object sender, EventArgs e)
        {
            // The designer also gives CloseBtn DialogResult.Cancel; this handler overwrites it so
            // that a completed activation returns OK.
            if (ActivationResult)
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                this.DialogResult = DialogResult.Cancel;
            }
            Close();
        }

        private void ActivationProc()
        {
            // The probe runs before validation, and each failure returns right after showing its
            // own status, so validation never runs when the probe fails.
            if (!TestConnection())
            {
                OnConnectionFailed();
                return;
            }
            OnConnectionOk();

            if (!ValidateActivation())
            {
                OnValidationFailed();
                return;
            }

            // FavBusher.OnActivationSuccess runs on the worker thread, before OnValidationOk
            // marshals the success display to the UI thread.
            FavBusher.OnActivationSuccess();
            OnValidationOk();
        }

        /// <summary>
        /// Returns true only when the response body contains the marker &lt;div id="result"&gt;ok.
        /// A timeout, an HTTP error or any other exception is caught, leaves resString empty and so
        /// gives false.
        /// </summary>
        private bool TestConnection()
        {
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create("http://www.vendor-site.example/TestConnection.aspx");
            req.Timeout = 5000; 
            req.UseDefaultCredentials = true;
            req.UserAgent = "UserAgent:  Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; GTB5; .NET CLR 1.1.4322; .NET CLR 2.0.50727; .NET CLR 3.0.04506.648; .NET CLR 3.5.21022)";
            req.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, " +
				"application/x-shockwave-flash, application/vnd.ms-excel, " +
				"application/vnd.ms-powerpoint, application/msword, " +
				"application/x-ms-application, application/x-ms-xbap, " +
				"application/vnd.ms-xpsdocument, application/xaml+xml, */*";

            string resString = "";
            try
            {
                WebResponse resp = req.GetResponse();
                System.IO.Stream stream = resp.GetResponseStream();
                byte[] a = null;
                // When the server sends a length, a buffer of exactly that size is passed to one
                // Read call. Otherwise (ContentLength of -1 or 0) one read of at most 4096 bytes
                // is decoded, using the count Read returned.
                if (resp.ContentLength > 0)
                {
                    a = new Byte[resp.ContentLength];
                    stream.Read(a, 0, (int)resp.ContentLength);
                    resString = new string(Encoding.ASCII.GetChars(a, 0, (int)resp.ContentLength));
                }
                else
                {
                    a = new Byte[4096];
                    int conLen = stream.Read(a, 0, 4096);
                    resString = new string(Encoding.ASCII.GetChars(a, 0, (int)conLen));
                }

                stream.Close();
                resp.Close();
            }
            catch (Exception)
            {
            }

            if (resString.Length != 0 && resString.IndexOf("<div id=\"result\">ok") != -1)
                return true;

            return false;
        }

        private delegate void OnConnectionFailedCallback();
	    /// <summary>
	    /// All four result methods follow this pattern: called from the worker, each re-invokes
	    /// itself through a matching delegate when off the UI thread, and only the else branch
	    /// touches controls. Invoke is synchronous, so the worker waits until the update is done.
	    /// </summary>
	    private void OnConnectionFailed()
        {
            if (this.InvokeRequired)
            {
                OnConnectionFailedCallback d = new OnConnectionFailedCallback(OnConnectionFailed);
                this.Invoke(d);
            }
            else
            {
                WaitConnection.Visible = false;
                ConnectionFail.Visible = true;
                ResultConfirmation1.Text = "Connection fail.";
                ResultConfirmation1.ForeColor = Color.Red;
                ResultConfirmation1.Visible = true;
                ResultConfirmation2.Text = "Please, try again later...";
                ResultConfirmation2.ForeColor = Color.Red;
                ResultConfirmation2.Visible = true;
                // Only Close is re-enabled; the key box and Activate stay disabled, so after a
                // connection failure the dialog can only be closed.
                CloseBtn.Enabled = true;
            }
        }

        private delegate void OnConnectionOkCallback();
        private void OnConnectionOk()
        {
            if (this.InvokeRequired)
            {
                OnConnectionOkCallback d = new OnConnectionOkCallback(OnConnectionOk);
                this.Invoke(d);
            }
            else
            {
                // Replaces the connection spinner with the check mark and reveals the validation
                // row with its own spinner, which OnValidationOk or OnValidationFailed later
                // replaces.
                WaitConnection.Visible = false;
                ConnectingOk.Visible = true;
                ActivationLbl.Visible = true;
                WaitValidation.Visible = true;
            }
        }

        private bool ValidateActivation()
        {
            // The query carries FavBusher.InstallationID and the entered key text. The timeout is
            // 10 seconds, and the reply is read and tested exactly as in TestConnection.
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(
                            "http://www.vendor-site.example/NorvevoActivateProduct.aspx?guid=" + FavBusher.InstallationID.ToString() + "&key=" + ActivationKeyBox.Text);
            req.Timeout = 10000;
            req.UseDefaultCredentials = true;
            req.UserAgent = "UserAgent:  Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; GTB5; .NET CLR 1.1.4322; .NET CLR 2.0.50727; .NET CLR 3.0.04506.648; .NET CLR 3.5.21022)";
            req.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, " +
				"application/x-shockwave-flash, application/vnd.ms-excel, " +
				"application/vnd.ms-powerpoint, application/msword, " +
				"application/x-ms-application, application/x-ms-xbap, " +
				"application/vnd.ms-xpsdocument, application/xaml+xml, */*";
     
            string resString = "";
            try
            {
                WebResponse resp = req.GetResponse();
                System.IO.Stream stream = resp.GetResponseStream();
                byte[] a = null;
                if (resp.ContentLength > 0)
                {
                    a = new Byte[resp.ContentLength];
                    stream.Read(a, 0, (int)resp.ContentLength);
                    resString = new string(Encoding.ASCII.GetChars(a, 0, (int)resp.ContentLength));
                }
                else
                {
                    a = new Byte[4096];
                    int conLen = stream.Read(a, 0, 4096);
                    resString = new string(Encoding.ASCII.GetChars(a, 0, (int)conLen));
                }
                stream.Close();
                resp.Close();
            }
            catch (Exception)
            {
            }

            // Same rule as the probe: a missing marker, an empty body or a swallowed exception all
            // count as a rejected key.
            if (resString.Length != 0 && resString.IndexOf("<div id=\"result\">ok") != -1)
                return true;

            return false;
        }

        private delegate void OnValidationFailedCallback();
        private void OnValidationFailed()
        {
            if (this.InvokeRequired)
            {
                OnValidationFailedCallback d = new OnValidationFailedCallback(OnValidationFailed);
                this.Invoke(d);
            }
            else
            {
                WaitValidation.Visible = false;
                ActivationFail.Visible = true;
                ResultConfirmation1.Text = "Activation fail.";
                ResultConfirmation1.ForeColor = Color.Red;
                ResultConfirmation1.Visible = true;
                ResultConfirmation2.Text = "Please correct the validation key!";
                ResultConfirmation2.ForeColor = Color.Red;
                ResultConfirmation2.Visible = true;
                // Unlike a connection failure, this re-enables the key box and Activate so the
                // user can correct the code and retry on a new worker thread.
                ActivationKeyBox.Enabled = true;
                ActivateBt.Enabled = true;
                CloseBtn.Enabled = true;
            }
        }

        private delegate void OnValidationOkCallback();
        private void OnValidationOk()
        {
            if (this.InvokeRequired)
            {
                OnValidationOkCallback d = new OnValidationOkCallback(OnValidationOk);
                this.Invoke(d);
            }
            else
            {
                // The flag is set on the UI thread and Close is enabled last, so any Close click
                // after success sees true and returns OK.
                ActivationResult = true;
                WaitValidation.Visible = false;
                ValidationOk.Visible = true;
                ResultConfirmation1.Text = "Congradulations!";
                ResultConfirmation1.ForeColor = Color.DarkGreen;
                ResultConfirmation1.Visible = true;
                ResultConfirmation2.Text = "What’sNewer copy has been successfully activated.";
                ResultConfirmation2.ForeColor = Color.DarkGreen;
                ResultConfirmation2.Visible = true;
                CloseBtn.Enabled = true;
            }
        }

        private void OnLinkCLicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the purchase page through Process.Start with Internet Explorer as the program;
            // this runs on the UI thread and does not affect activation state.
            System.Diagnostics.Process.Start("iexplore.exe", "http://www.vendor-site.example/WhatsnewerBuyNow.htm");
        }
    }
}
