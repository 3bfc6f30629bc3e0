 using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaRia.Helpers
{
	public class AutoSpotSelection : System.Windows.Forms.Form
	{
        private System.Windows.Forms.NumericUpDown nudSwitchTime;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox cbLanding;
        private System.Windows.Forms.CheckBox cbTakeoff;
        private System.Windows.Forms.CheckBox cbTaxiin;
        private System.Windows.Forms.Button bClose;
        private Definitions profile = Definitions.Instance;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public AutoSpotSelection()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            nudSwitchTime.Value = Convert.ToDecimal(profile.AutoSpotMinutes);
            cbLanding.Checked = profile.AutoSpotPreferLanding;
            cbTakeoff.Checked = profile.AutoSpotPreferTakeoff;
            cbTaxiin.Checked = profile.AutoSpotIncludeTaxi;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.nudSwitchTime = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cbLanding = new System.Windows.Forms.CheckBox();
            this.cbTakeoff = new System.Windows.Forms.CheckBox();
            this.cbTaxiin = new System.Windows.Forms.CheckBox();
            this.bClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudSwitchTime)).BeginInit();
            this.SuspendLayout();
            // 
            // nudSwitchTime
            // 
            this.nudSwitchTime.Location = new System.Drawing.Point(155, 18);
            this.nudSwitchTime.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.nudSwitchTime.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudSwitchTime.Name = "nudSwitchTime";
            this.nudSwitchTime.Size = new System.Drawing.Size(43, 20);
            this.nudSwitchTime.TabIndex = 0;
            this.nudSwitchTime.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.nudSwitchTime.ValueChanged += new System.EventHandler(this.nudSwitchTime_ValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(138, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Switch to new aircraft every";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(205, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(43, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "minutes";
            // 
            // cbLanding
            // 
            this.cbLanding.AutoSize = true;
            this.cbLanding.Location = new System.Drawing.Point(15, 59);
            this.cbLanding.Name = "cbLanding";
            this.cbLanding.Size = new System.Drawing.Size(120, 17);
            this.cbLanding.TabIndex = 3;
            this.cbLanding.Text = "Prefer landing traffic";
            this.cbLanding.UseVisualStyleBackColor = true;
            this.cbLanding.Click += new System.EventHandler(this.cbLanding_Click);
            // 
            // cbTakeoff
            // 
            this.cbTakeoff.AutoSize = true;
            this.cbTakeoff.Location = new System.Drawing.Point(15, 86);
            this.cbTakeoff.Name = "cbTakeoff";
            this.cbTakeoff.Size = new System.Drawing.Size(135, 17);
            this.cbTakeoff.TabIndex = 4;
            this.cbTakeoff.Text = "Prefer planes taking off";
            this.cbTakeoff.UseVisualStyleBackColor = true;
            this.cbTakeoff.Click += new System.EventHandler(this.cbTakeoff_Click);
            // 
            // cbTaxiin
            // 
            this.cbTaxiin.AutoSize = true;
            this.cbTaxiin.Location = new System.Drawing.Point(141, 59);
            this.cbTaxiin.Name = "cbTaxiin";
            this.cbTaxiin.Size = new System.Drawing.Size(98, 17);
            this.cbTaxiin.TabIndex = 5;
            this.cbTaxiin.Text = "including taxi-in";
            this.cbTaxiin.UseVisualStyleBackColor = true;
            this.cbTaxiin.Click += new System.EventHandler(this.cbTaxiin_Click);
            // 
            // bClose
            // 
            this.bClose.Location = new System.Drawing.Point(97, 124);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 23);
            this.bClose.TabIndex = 6;
            this.bClose.Text = "Done";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // AutoSpotSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(258, 163);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.cbTaxiin);
            this.Controls.Add(this.cbTakeoff);
            this.Controls.Add(this.cbLanding);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.nudSwitchTime);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "AutoSpotSelection";
            this.Text = "AutoSpot parameters";
            ((System.ComponentModel.ISupportInitialize)(this.nudSwitchTime)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void nudSwitchTime_ValueChanged(object sender, EventArgs e)
        {
            profile.AutoSpotMinutes = Convert.ToDouble(nudSwitchTime.Value);
        }

        private void cbLanding_Click(object sender, EventArgs e)
        {
            profile.AutoSpotPreferLanding = cbLanding.Checked;
            if (profile.AutoSpotPreferLanding)
            {
                cbTakeoff.Checked = false;
                profile.AutoSpotPreferTakeoff = false;
            }
        }

        private void cbTaxiin_Click(object sender, EventArgs e)
        {
            profile.AutoSpotIncludeTaxi = cbTaxiin.Checked;
        }

        private void cbTakeoff_Click(object sender, EventArgs e)
        {
            profile.AutoSpotPreferTakeoff = cbTakeoff.Checked;
            if (profile.AutoSpotPreferTakeoff)
            {
                cbLanding.Checked = false;
                profile.AutoSpotPreferLanding = false;
            }
        }
    }
}
