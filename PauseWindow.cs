using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Modal notice shown while the simulator is paused. It has no close box: MainDialog closes
    /// it when the simulator is unpaused or quits. Close() on a window that is already closed does
    /// nothing.
    /// </summary>
    public class PauseWindow : Form
    {
        private Label labelPaused;

        private System.ComponentModel.IContainer components = null;

        public PauseWindow()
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
            this.labelPaused = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelPaused
            // 
            this.labelPaused.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelPaused.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPaused.Location = new System.Drawing.Point(0, 0);
            this.labelPaused.Name = "labelPaused";
            this.labelPaused.Size = new System.Drawing.Size(284, 81);
            this.labelPaused.TabIndex = 0;
            this.labelPaused.Text = "Simulator paused";
            this.labelPaused.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PauseWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 81);
            this.ControlBox = false;
            this.Controls.Add(this.labelPaused);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PauseWindow";
            this.ShowInTaskbar = false;
            this.Text = "BellaRia";
            this.ResumeLayout(false);
        }
    }
}
