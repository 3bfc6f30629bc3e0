namespace BellaRia
{
    partial class SimAiNetworked
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cbLltxSeparate = new System.Windows.Forms.CheckBox();
            this.tbRemotePath = new System.Windows.Forms.TextBox();
            this.label40 = new System.Windows.Forms.Label();
            this.tbKMLPath = new System.Windows.Forms.TextBox();
            this.label34 = new System.Windows.Forms.Label();
            this.bChangeKml = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cbLltxSeparate
            // 
            this.cbLltxSeparate.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cbLltxSeparate.Location = new System.Drawing.Point(11, 21);
            this.cbLltxSeparate.Margin = new System.Windows.Forms.Padding(2);
            this.cbLltxSeparate.Name = "cbLltxSeparate";
            this.cbLltxSeparate.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbLltxSeparate.Size = new System.Drawing.Size(231, 17);
            this.cbLltxSeparate.TabIndex = 27;
            this.cbLltxSeparate.Text = "LLTX is run on a separate computer ";
            this.cbLltxSeparate.UseVisualStyleBackColor = true;
            this.cbLltxSeparate.CheckedChanged += new System.EventHandler(this.cbLltxSeparate_CheckedChanged);
            // 
            // tbRemotePath
            // 
            this.tbRemotePath.Location = new System.Drawing.Point(200, 86);
            this.tbRemotePath.Margin = new System.Windows.Forms.Padding(2);
            this.tbRemotePath.Name = "tbRemotePath";
            this.tbRemotePath.Size = new System.Drawing.Size(405, 20);
            this.tbRemotePath.TabIndex = 26;
            this.tbRemotePath.TextChanged += new System.EventHandler(this.tbRemotePath_TextChanged);
            // 
            // label40
            // 
            this.label40.AutoSize = true;
            this.label40.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label40.Location = new System.Drawing.Point(11, 89);
            this.label40.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label40.Name = "label40";
            this.label40.Size = new System.Drawing.Size(185, 13);
            this.label40.TabIndex = 25;
            this.label40.Text = "Flightplan path on simulator computer:";
            // 
            // tbKMLPath
            // 
            this.tbKMLPath.Location = new System.Drawing.Point(153, 51);
            this.tbKMLPath.Margin = new System.Windows.Forms.Padding(2);
            this.tbKMLPath.Name = "tbKMLPath";
            this.tbKMLPath.ReadOnly = true;
            this.tbKMLPath.Size = new System.Drawing.Size(386, 20);
            this.tbKMLPath.TabIndex = 19;
            // 
            // label34
            // 
            this.label34.AutoSize = true;
            this.label34.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label34.Location = new System.Drawing.Point(11, 54);
            this.label34.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label34.Name = "label34";
            this.label34.Size = new System.Drawing.Size(141, 13);
            this.label34.TabIndex = 17;
            this.label34.Text = "Local path on this computer:";
            // 
            // bChangeKml
            // 
            this.bChangeKml.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bChangeKml.Location = new System.Drawing.Point(543, 49);
            this.bChangeKml.Margin = new System.Windows.Forms.Padding(2);
            this.bChangeKml.Name = "bChangeKml";
            this.bChangeKml.Size = new System.Drawing.Size(62, 23);
            this.bChangeKml.TabIndex = 21;
            this.bChangeKml.Text = "Change";
            this.bChangeKml.UseVisualStyleBackColor = true;
            this.bChangeKml.Click += new System.EventHandler(this.bChangeKml_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(282, 119);
            this.button1.Margin = new System.Windows.Forms.Padding(2);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(71, 29);
            this.button1.TabIndex = 30;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // SimAiNetworked
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(620, 159);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.cbLltxSeparate);
            this.Controls.Add(this.tbRemotePath);
            this.Controls.Add(this.label40);
            this.Controls.Add(this.tbKMLPath);
            this.Controls.Add(this.label34);
            this.Controls.Add(this.bChangeKml);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "SimAiNetworked";
            this.Text = "Settings for running LLTX on a separate computer in Simulator AI mode";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox cbLltxSeparate;
        private System.Windows.Forms.TextBox tbRemotePath;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.TextBox tbKMLPath;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.Button bChangeKml;
        private System.Windows.Forms.Button button1;
    }
}
