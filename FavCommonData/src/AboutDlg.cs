/*
 * Builds a fixed-size About box: a transparent bold label with SystemData.AboutVersionString over
 * the AboutBronse1 background picture, and one OK button. The dialog has no logic of its own;
 * everything is set once in the constructor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace FavCommonData
{
    /// <summary>
    /// The About box: the version and licence state from SystemData.AboutVersionString on the
    /// About picture. Callers place it, so it opens where Location says.
    /// </summary>
    public class AboutDlg : Form
    {
        private Label VersionLbl;
        private Button OkBtn;

        public AboutDlg()
        {
            VersionLbl = new Label();
            OkBtn = new Button();
            // Layout is suspended while the children are set up and added, then resumed at the
            // end, so it is computed once.
            SuspendLayout();

            VersionLbl.AutoSize = true;
            VersionLbl.BackColor = Color.Transparent;
            VersionLbl.Font = new Font("Tahoma", 12F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(0)));
            // Positions are fixed pixels in the 400 by 300 client area; AutoScaleMode.None below
            // keeps them from being rescaled for the system font.
            VersionLbl.Location = new Point(14, 120);
            VersionLbl.Name = "VersionLbl";
            VersionLbl.Text = SystemData.AboutVersionString;

            OkBtn.DialogResult = DialogResult.OK;
            OkBtn.Location = new Point(310, 265);
            OkBtn.Name = "OkBtn";
            OkBtn.Size = new Size(75, 23);
            OkBtn.Text = "OK";
            OkBtn.UseVisualStyleBackColor = true;

            // OK is both the accept and the cancel button, so Enter and Escape both close the
            // dialog with DialogResult.OK.
            AcceptButton = OkBtn;
            CancelButton = OkBtn;
            AutoScaleMode = AutoScaleMode.None;
            BackgroundImage = global::FavCommonData.Properties.Resources.AboutBronse1;
            ClientSize = new Size(400, 300);
            Controls.Add(VersionLbl);
            Controls.Add(OkBtn);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AboutDlg";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "About " + SystemData.ProgramTitle;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
