namespace BellaRia
{
	partial class FlightAwareCredentials
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TextBox tbUserName;
		private System.Windows.Forms.TextBox tbAPIKey;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.RichTextBox rtbFlightAwareHint;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;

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
			this.tbUserName = new System.Windows.Forms.TextBox();
			this.tbAPIKey = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.rtbFlightAwareHint = new System.Windows.Forms.RichTextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// tbUserName
			// 
			this.tbUserName.Location = new System.Drawing.Point(79, 203);
			this.tbUserName.Name = "tbUserName";
			this.tbUserName.Size = new System.Drawing.Size(116, 20);
			this.tbUserName.TabIndex = 0;
			this.tbUserName.TextChanged += new System.EventHandler(this.tb_TextChanged);
			// 
			// tbAPIKey
			// 
			this.tbAPIKey.Location = new System.Drawing.Point(78, 240);
			this.tbAPIKey.Name = "tbAPIKey";
			this.tbAPIKey.Size = new System.Drawing.Size(302, 20);
			this.tbAPIKey.TabIndex = 1;
			this.tbAPIKey.TextChanged += new System.EventHandler(this.tb_TextChanged);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(304, 269);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 26);
			this.button1.TabIndex = 2;
			this.button1.Text = "Submit";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(12, 269);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 26);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// rtbFlightAwareHint
			// 
			this.rtbFlightAwareHint.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.rtbFlightAwareHint.Location = new System.Drawing.Point(21, 12);
			this.rtbFlightAwareHint.Name = "rtbFlightAwareHint";
			this.rtbFlightAwareHint.ReadOnly = true;
			this.rtbFlightAwareHint.Size = new System.Drawing.Size(358, 171);
			this.rtbFlightAwareHint.TabIndex = 4;
			this.rtbFlightAwareHint.Text = "";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(18, 206);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(55, 13);
			this.label1.TabIndex = 5;
			this.label1.Text = "Username";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(28, 243);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(44, 13);
			this.label2.TabIndex = 6;
			this.label2.Text = "API key";
			// 
			// FlightAwareCredentials
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(401, 313);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.rtbFlightAwareHint);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.tbAPIKey);
			this.Controls.Add(this.tbUserName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FlightAwareCredentials";
			this.Text = "FlightAwareCredentials";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
