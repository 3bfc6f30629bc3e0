/*
 * Small tool window that edits three offline traffic percentages on the Definitions singleton:
 * general aviation, helicopters and military. The constructor loads the current values into the
 * spinners. Each spinner's ValueChanged handler writes its value straight back to the singleton,
 * so changes take effect while the window is open, and Close only closes the window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SQLite;
using LockheedMartin.Prepar3D.SimConnect;
using BellaRia;
using BellaRia.Database;

namespace BellaRia.OfflineTraffic
{
    public class OfflineTrafficPercentages : Form
    {
        private NumericUpDown nudGaPerc;
        private NumericUpDown nudHeliPerc;
        private NumericUpDown nudMilPerc;
        private Button bClose;

        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label2;
        private Label label3;

        public OfflineTrafficPercentages()
        {
            InitializeComponent();
            // The handlers are already wired, so these assignments raise ValueChanged and write
            // the same values back; no Minimum or Maximum is set, so stored values must lie within
            // NumericUpDown's default 0 to 100 or the assignment throws.
            nudGaPerc.Value = Convert.ToDecimal(Definitions.Instance.OfflineTrafficPercentGA);
            nudHeliPerc.Value = Convert.ToDecimal(Definitions.Instance.OfflineTrafficPercentHelo);
            nudMilPerc.Value = Convert.ToDecimal(Definitions.Instance.OfflineTrafficPercentMil);
        }


        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void nudGaPerc_ValueChanged(object sender, EventArgs e)
        {
            // The spinner's decimal value is converted to double for the singleton property.
            Definitions.Instance.OfflineTrafficPercentGA =  Convert.ToDouble(nudGaPerc.Value);
        }

        private void nudHeliPerc_ValueChanged(object sender, EventArgs e)
        {
            Definitions.Instance.OfflineTrafficPercentHelo = Convert.ToDouble(nudHeliPerc.Value);
        }

        private void nudMilPerc_ValueChanged(object sender, EventArgs e)
        {
            Definitions.Instance.OfflineTrafficPercentMil = Convert.ToDouble(nudMilPerc.Value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; each spinner starts at 100 until the constructor replaces its value.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OfflineTrafficPercentages));
            this.nudGaPerc = new System.Windows.Forms.NumericUpDown();
            this.nudHeliPerc = new System.Windows.Forms.NumericUpDown();
            this.nudMilPerc = new System.Windows.Forms.NumericUpDown();
            this.bClose = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.nudGaPerc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHeliPerc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMilPerc)).BeginInit();
            this.SuspendLayout();
            // 
            // nudGaPerc
            // 
            this.nudGaPerc.Location = new System.Drawing.Point(108, 12);
            this.nudGaPerc.Name = "nudGaPerc";
            this.nudGaPerc.Size = new System.Drawing.Size(52, 20);
            this.nudGaPerc.TabIndex = 0;
            this.nudGaPerc.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudGaPerc.ValueChanged += new System.EventHandler(this.nudGaPerc_ValueChanged);
            // 
            // nudHeliPerc
            // 
            this.nudHeliPerc.Location = new System.Drawing.Point(108, 36);
            this.nudHeliPerc.Name = "nudHeliPerc";
            this.nudHeliPerc.Size = new System.Drawing.Size(52, 20);
            this.nudHeliPerc.TabIndex = 1;
            this.nudHeliPerc.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudHeliPerc.ValueChanged += new System.EventHandler(this.nudHeliPerc_ValueChanged);
            // 
            // nudMilPerc
            // 
            this.nudMilPerc.Location = new System.Drawing.Point(108, 62);
            this.nudMilPerc.Name = "nudMilPerc";
            this.nudMilPerc.Size = new System.Drawing.Size(52, 20);
            this.nudMilPerc.TabIndex = 2;
            this.nudMilPerc.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudMilPerc.ValueChanged += new System.EventHandler(this.nudMilPerc_ValueChanged);
            // 
            // bClose
            // 
            this.bClose.Location = new System.Drawing.Point(61, 96);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(66, 24);
            this.bClose.TabIndex = 3;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "General aviation";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 38);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(60, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Helicopters";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 64);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(39, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Military";
            // 
            // OfflineTrafficPercentages
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(178, 132);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.nudMilPerc);
            this.Controls.Add(this.nudHeliPerc);
            this.Controls.Add(this.nudGaPerc);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "OfflineTrafficPercentages";
            this.Text = "Adjust traffic density";
            ((System.ComponentModel.ISupportInitialize)(this.nudGaPerc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHeliPerc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMilPerc)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
