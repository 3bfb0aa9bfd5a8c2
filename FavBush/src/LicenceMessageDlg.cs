using System.Drawing;
using System.Windows.Forms;

namespace FavBush
{
    /// <summary>
    /// The look the licence notices share with ActivationDlg: a message on the notice picture, and
    /// an OK button that FavBusher reads as "go on" or "activate" beside a Cancel button.
    /// </summary>
    public class LicenceMessageDlg : Form
    {
        private Label MessageLbl;
        private Button OkBtn;
        private Button CancelBtn;

        public LicenceMessageDlg(Image Background, string Message, string OkText, string CancelText)
        {
            MessageLbl = new Label();
            OkBtn = new Button();
            CancelBtn = new Button();
            SuspendLayout();

            MessageLbl.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            MessageLbl.ForeColor = SystemColors.HotTrack;
            MessageLbl.BackColor = Color.Transparent;
            MessageLbl.Location = new Point(14, 81);
            MessageLbl.Name = "MessageLbl";
            MessageLbl.Size = new Size(330, 140);
            MessageLbl.Text = Message;

            OkBtn.DialogResult = DialogResult.OK;
            OkBtn.Font = new Font("Tahoma", 11F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(0)));
            OkBtn.Location = new Point(95, 323);
            OkBtn.Name = "OkBtn";
            OkBtn.Size = new Size(90, 23);
            OkBtn.Text = OkText;
            OkBtn.UseVisualStyleBackColor = true;

            CancelBtn.DialogResult = DialogResult.Cancel;
            CancelBtn.Location = new Point(195, 323);
            CancelBtn.Name = "CancelBtn";
            CancelBtn.Size = new Size(75, 23);
            CancelBtn.Text = CancelText;
            CancelBtn.UseVisualStyleBackColor = true;

            AcceptButton = OkBtn;
            CancelButton = CancelBtn;
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.Cornsilk;
            BackgroundImage = Background;
            ClientSize = new Size(360, 370);
            Controls.Add(MessageLbl);
            Controls.Add(OkBtn);
            Controls.Add(CancelBtn);
            Font = new Font("Tahoma", 11F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
        }
    }

    /// <summary>
    /// Shown when the activated computer's fingerprint has changed too much. OK starts a new trial.
    /// </summary>
    public class HardwareChangedDlg : LicenceMessageDlg
    {
        public HardwareChangedDlg()
            : base(global::FavBush.Properties.Resources.LicHardware,
                   "The hardware of this computer has changed, so What’sNewer is no longer activated on it.\r\n\r\n" +
                   "Press Continue to use it as a trial copy and activate it again.",
                   "Continue", "Exit")
        {
            Name = "HardwareChangedDlg";
        }
    }

    /// <summary>
    /// Reminds that the trial ends soon. OK opens the activation.
    /// </summary>
    public class RemindTrialDlg : LicenceMessageDlg
    {
        public RemindTrialDlg(int DaysLeft)
            : base(global::FavBush.Properties.Resources.LicRemidber,
                   "Your What’sNewer trial period ends in " + DaysLeft + (DaysLeft == 1 ? " day." : " days.") + "\r\n\r\n" +
                   "Activate now to keep tracking your pages.",
                   "Activate Now", "Later")
        {
            Name = "RemindTrialDlg";
        }
    }

    /// <summary>
    /// Tells that the trial is over. OK opens the activation; anything else ends the program.
    /// </summary>
    public class CompleteTrialDlg : LicenceMessageDlg
    {
        public CompleteTrialDlg()
            : base(global::FavBush.Properties.Resources.LicRemidber,
                   "Your What’sNewer trial period has expired.\r\n\r\nActivate it to go on using it.",
                   "Activate", "Exit")
        {
            Name = "CompleteTrialDlg";
        }
    }
}
