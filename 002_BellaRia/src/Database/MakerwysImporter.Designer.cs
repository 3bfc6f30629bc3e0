using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace BellaRia.Database
{
    partial class MakerwysImporter
    {
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if ( disposing && ( components != null ))
                components.Dispose();

            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager( typeof( MakerwysImporter) );

            this.bImport = new System.Windows.Forms.Button();
            this.tbRwys = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.bClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // bImport
            // 
            this.bImport.Location = new System.Drawing.Point(51, 24);
            this.bImport.Name = "bImport";
            this.bImport.Size = new System.Drawing.Size(155, 44);
            this.bImport.TabIndex = 0;
            this.bImport.Text = "Import MAKERWYS data";
            this.bImport.UseVisualStyleBackColor = true;
            this.bImport.Click += new System.EventHandler(this.bImport_Click);
            // 
            // tbRwys
            // 
            this.tbRwys.Location = new System.Drawing.Point(180, 90);
            this.tbRwys.Name = "tbRwys";
            this.tbRwys.ReadOnly = true;
            this.tbRwys.Size = new System.Drawing.Size(56, 20);
            this.tbRwys.TabIndex = 22;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 93);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(162, 13);
            this.label1.TabIndex = 21;
            this.label1.Text = "Number of runways in database: ";
            // 
            // bClose
            // 
            this.bClose.Location = new System.Drawing.Point(99, 130);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 23);
            this.bClose.TabIndex = 25;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // MakerwysImporter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(262, 172);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.tbRwys);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bImport);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MakerwysImporter";
            this.Text = "Importer";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Button bImport;
        private TextBox tbRwys;
        private Label label1;
        private Button bClose;
    }
}
