namespace GarbeZa
{
    public partial class BrowsersHolderForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;

        public BrowsersHolderForm()
        {
             InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BrowsersHolderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1092, 866);
            this.Name = "BrowsersHolderForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "BrowsersHolderFrom";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
