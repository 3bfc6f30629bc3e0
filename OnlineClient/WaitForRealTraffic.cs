using System.Windows.Forms;

namespace BellaRia.OnlineClient
{
    /// <summary>
    /// Modal notice shown after the RealTraffic client thread is started. MainDialog closes it
    /// when the first data arrives or on disconnect; the user may close it earlier, and a later
    /// Close() on the closed window does nothing.
    /// </summary>
    public class WaitForRealTraffic : Form
    {
        private Label labelWait;

        private System.ComponentModel.IContainer components = null;

        public WaitForRealTraffic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelWait = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelWait
            // 
            this.labelWait.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelWait.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelWait.Location = new System.Drawing.Point(0, 0);
            this.labelWait.Name = "labelWait";
            this.labelWait.Size = new System.Drawing.Size(324, 81);
            this.labelWait.TabIndex = 0;
            this.labelWait.Text = "Waiting for RealTraffic data...";
            this.labelWait.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // WaitForRealTraffic
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 81);
            this.Controls.Add(this.labelWait);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitForRealTraffic";
            this.ShowInTaskbar = false;
            this.Text = "RealTraffic";
            this.ResumeLayout(false);
        }
    }
}
