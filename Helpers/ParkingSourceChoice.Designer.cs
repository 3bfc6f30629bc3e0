 using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaRia.Helpers
{
	public class ParkingSourceChoice : System.Windows.Forms.Form
	{
        private System.Windows.Forms.RadioButton rbGateCodes;
        private System.Windows.Forms.RadioButton rbTraffic;
        private System.Windows.Forms.Button button1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public ParkingSourceChoice()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            rbGateCodes.Checked = Definitions.Instance.StaticByGateCodes;
            rbTraffic.Checked = !Definitions.Instance.StaticByGateCodes;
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
            this.rbGateCodes = new System.Windows.Forms.RadioButton();
            this.rbTraffic = new System.Windows.Forms.RadioButton();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // rbGateCodes
            // 
            this.rbGateCodes.AutoSize = true;
            this.rbGateCodes.Location = new System.Drawing.Point(12, 12);
            this.rbGateCodes.Name = "rbGateCodes";
            this.rbGateCodes.Size = new System.Drawing.Size(144, 17);
            this.rbGateCodes.TabIndex = 0;
            this.rbGateCodes.TabStop = true;
            this.rbGateCodes.Text = "use gate codes if present";
            this.rbGateCodes.UseVisualStyleBackColor = true;
            this.rbGateCodes.Click += new System.EventHandler(this.rbGateCodes_Click);
            // 
            // rbTraffic
            // 
            this.rbTraffic.AutoSize = true;
            this.rbTraffic.Location = new System.Drawing.Point(12, 35);
            this.rbTraffic.Name = "rbTraffic";
            this.rbTraffic.Size = new System.Drawing.Size(107, 17);
            this.rbTraffic.TabIndex = 1;
            this.rbTraffic.TabStop = true;
            this.rbTraffic.Text = "use current traffic";
            this.rbTraffic.UseVisualStyleBackColor = true;
            this.rbTraffic.Click += new System.EventHandler(this.rbGateCodes_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(51, 70);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // ParkingSourceChoice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(176, 114);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.rbTraffic);
            this.Controls.Add(this.rbGateCodes);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ParkingSourceChoice";
            this.Text = "Select parking datasource";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void rbGateCodes_Click(object sender, EventArgs e)
        {
            if (rbGateCodes.Checked)
            {
                Definitions.Instance.StaticByGateCodes = true;
            }
            else
            {
                Definitions.Instance.StaticByGateCodes = false;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

    }
}
