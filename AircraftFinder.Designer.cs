namespace BellaRia
{
    partial class AircraftFinder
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AircraftFinder));
            this.buttonSubmit = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.tbAcType = new System.Windows.Forms.TextBox();
            this.tbCurrentModel = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dgvAirPlanes = new System.Windows.Forms.DataGridView();
            this.folderName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.atcAirline = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.uiVariation = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.model = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TypeMapping = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.buttonFilter = new System.Windows.Forms.Button();
            this.tbfilter = new System.Windows.Forms.TextBox();
            this.groupBox4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAirPlanes)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonSubmit
            // 
            this.buttonSubmit.Location = new System.Drawing.Point(414, 428);
            this.buttonSubmit.Name = "buttonSubmit";
            this.buttonSubmit.Size = new System.Drawing.Size(141, 31);
            this.buttonSubmit.TabIndex = 3;
            this.buttonSubmit.Text = "Replace";
            this.buttonSubmit.UseVisualStyleBackColor = true;
            this.buttonSubmit.Click += new System.EventHandler(this.buttonSubmit_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(15, 428);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(145, 31);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.tbAcType);
            this.groupBox4.Controls.Add(this.tbCurrentModel);
            this.groupBox4.Location = new System.Drawing.Point(15, 12);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(540, 58);
            this.groupBox4.TabIndex = 13;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Aircraft type and livery in use";
            // 
            // tbAcType
            // 
            this.tbAcType.Location = new System.Drawing.Point(21, 23);
            this.tbAcType.Name = "tbAcType";
            this.tbAcType.ReadOnly = true;
            this.tbAcType.Size = new System.Drawing.Size(124, 20);
            this.tbAcType.TabIndex = 1;
            // 
            // tbCurrentModel
            // 
            this.tbCurrentModel.Location = new System.Drawing.Point(160, 23);
            this.tbCurrentModel.Name = "tbCurrentModel";
            this.tbCurrentModel.ReadOnly = true;
            this.tbCurrentModel.Size = new System.Drawing.Size(372, 20);
            this.tbCurrentModel.TabIndex = 0;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonFilter);
            this.groupBox1.Controls.Add(this.tbfilter);
            this.groupBox1.Controls.Add(this.dgvAirPlanes);
            this.groupBox1.Location = new System.Drawing.Point(15, 87);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(540, 322);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select or doubleclick livery to replace it";
            // 
            // dgvAirPlanes
            // 
            this.dgvAirPlanes.AllowUserToAddRows = false;
            this.dgvAirPlanes.AllowUserToDeleteRows = false;
            this.dgvAirPlanes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvAirPlanes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.folderName,
            this.atcAirline,
            this.uiVariation,
            this.model,
            this.TypeMapping});
            this.dgvAirPlanes.Location = new System.Drawing.Point(6, 19);
            this.dgvAirPlanes.Name = "dgvAirPlanes";
            this.dgvAirPlanes.RowHeadersVisible = false;
            this.dgvAirPlanes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvAirPlanes.Size = new System.Drawing.Size(526, 252);
            this.dgvAirPlanes.TabIndex = 1;
            this.dgvAirPlanes.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvAirPlanes_CellMouseDoubleClick);
            // 
            // folderName
            // 
            this.folderName.HeaderText = "Folder";
            this.folderName.Name = "folderName";
            this.folderName.ReadOnly = true;
            // 
            // atcAirline
            // 
            this.atcAirline.HeaderText = "atc_airline";
            this.atcAirline.Name = "atcAirline";
            // 
            // uiVariation
            // 
            this.uiVariation.HeaderText = "ui_variation";
            this.uiVariation.Name = "uiVariation";
            // 
            // model
            // 
            this.model.HeaderText = "Model";
            this.model.Name = "model";
            this.model.ReadOnly = true;
            // 
            // TypeMapping
            // 
            this.TypeMapping.HeaderText = "ICAO code";
            this.TypeMapping.Name = "TypeMapping";
            this.TypeMapping.ReadOnly = true;
            // 
            // buttonFilter
            // 
            this.buttonFilter.Location = new System.Drawing.Point(284, 287);
            this.buttonFilter.Name = "buttonFilter";
            this.buttonFilter.Size = new System.Drawing.Size(112, 19);
            this.buttonFilter.TabIndex = 15;
            this.buttonFilter.Text = "Filter";
            this.buttonFilter.UseVisualStyleBackColor = true;
            this.buttonFilter.Click += new System.EventHandler(this.buttonFilter_Click);
            // 
            // tbfilter
            // 
            this.tbfilter.Location = new System.Drawing.Point(125, 286);
            this.tbfilter.Name = "tbfilter";
            this.tbfilter.Size = new System.Drawing.Size(148, 20);
            this.tbfilter.TabIndex = 14;
            // 
            // AircraftFinder
            // 
            this.AcceptButton = this.buttonFilter;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(571, 471);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSubmit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AircraftFinder";
            this.Text = "Replace livery";
            this.TopMost = true;
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAirPlanes)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button buttonSubmit;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.TextBox tbCurrentModel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox tbAcType;
        private System.Windows.Forms.DataGridView dgvAirPlanes;
        private System.Windows.Forms.DataGridViewTextBoxColumn folderName;
        private System.Windows.Forms.DataGridViewTextBoxColumn atcAirline;
        private System.Windows.Forms.DataGridViewTextBoxColumn uiVariation;
        private System.Windows.Forms.DataGridViewTextBoxColumn model;
        private System.Windows.Forms.DataGridViewTextBoxColumn TypeMapping;
        private System.Windows.Forms.Button buttonFilter;
        private System.Windows.Forms.TextBox tbfilter;
    }
}
