/*
 * Dialog that replaces the model title and type code of one Icao24Assignment with an entry picked
 * from the AI model list on the Definitions singleton. When the form loads, and each time Filter
 * is pressed, FillList rebuilds the grid from every model and keeps those whose folder, airline,
 * variation or model name contains the filter text, ignoring case. Submitting, by button or by
 * double-clicking a row, copies that row's model name and joined type codes into the assignment,
 * writes the definitions XML and closes the form. On closing, the form activates the open form
 * named TransponderDatabase.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using BellaRia.Database;

namespace BellaRia.Database
{
    public class AircraftChanger : Form
    {
        /// <summary>
        /// Assignment being edited; its typeIcao and title fill the read-only boxes and are
        /// overwritten on submit.
        /// </summary>
        private Icao24Assignment assi;

        private Button buttonSubmit;
        private Button buttonCancel;
        private GroupBox groupBox4;
        private TextBox tbCurrentModel;
        private GroupBox groupBox1;
        private TextBox tbAcType;
        private DataGridView dgvAirPlanes;
        private DataGridViewTextBoxColumn folderName;
        private DataGridViewTextBoxColumn atcAirline;
        private DataGridViewTextBoxColumn uiVariation;
        private DataGridViewTextBoxColumn model;
        private DataGridViewTextBoxColumn TypeMapping;
        private Button buttonFilter;
        private TextBox tbfilter;

        /// <summary>
        /// Captured from the singleton when the form is created; FillList reads models through it,
        /// while submit writes via Definitions.Instance directly.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        private System.ComponentModel.IContainer components = null;

        public AircraftChanger(Icao24Assignment farassi)
        {
            InitializeComponent();
            assi = farassi;
            tbAcType.Text = assi.typeIcao;
            tbCurrentModel.Text = assi.title;
            // The grid is filled in the Load handler, so it is filled when the form is shown, not
            // when it is constructed.
            this.Load += new EventHandler(AircraftFinder_Load);
            FormClosing += new FormClosingEventHandler(ProfileForm_FormClosing);
        }

        private void AircraftFinder_Load(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            FillList();
            Cursor.Current = Cursors.Default;
        }

        private void ProfileForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Application.OpenForms["TransponderDatabase"].Activate();
        }

        private void buttonSubmit_Click(object sender, EventArgs e)
        {
            // Only the first selected row is used; cell 3 holds the model name and cell 4 the
            // joined ICAO codes, in the order FillList writes them.
            if (dgvAirPlanes.SelectedRows != null && dgvAirPlanes.SelectedRows.Count > 0)
            {
                DataGridViewRow row = dgvAirPlanes.SelectedRows[0];
                DataGridViewCell c = row.Cells[3];
                if (c != null && c.Value != null)
                {
                    string sel = row.Cells[3].Value.ToString();
                    if (sel != null && sel.Length > 0)
                    {
                        // A model with no type mappings leaves cell 4 empty, so typeIcao becomes
                        // null instead of keeping its old value.
                        string sel2 = null;
                        c = row.Cells[4];
                        if (c != null && c.Value != null)
                        {
                            sel2 = row.Cells[4].Value.ToString();
                        }
                        assi.typeIcao = sel2;
                        assi.title = sel;
                        // The change is written to the definitions XML at once, before the form
                        // closes.
                        Definitions.Instance.WriteXML();
                        this.Close();
                    }
                }
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void dgvAirPlanes_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            int rowIndex = e.RowIndex;
            if (rowIndex >= 0)
            {
                // Clearing first makes the double-clicked row the only selection, so it is
                // SelectedRows[0]; a header click has row index -1 and is skipped.
                dgvAirPlanes.ClearSelection();
                dgvAirPlanes.Rows[rowIndex].Selected = true;
                // Both arguments are null, which is fine because buttonSubmit_Click reads neither.
                buttonSubmit_Click(null, null);
            }
        }

        private void buttonFilter_Click(object sender, EventArgs e)
        {
            FillList();            
        }


        private void FillList()
        {
            // Rows are cleared each time so a new filter replaces the list instead of appending to
            // it.
            dgvAirPlanes.Rows.Clear();
            foreach (AiModel amod in profile.aiDB.models)
            {
                // An empty filter box shows every model.
                if (tbfilter.Text != null && tbfilter.Text.Length > 0)
                {
                    // A model is kept if any of its four fields contains the text,
                    // case-insensitive; for example, filter "klm" keeps a model whose atcAirline
                    // is "KLM".
                    if (!amod.folderName.ToLower().Contains(tbfilter.Text.ToLower()) &&
                        !amod.atcAirline.ToLower().Contains(tbfilter.Text.ToLower()) &&
                        !amod.uiVariation.ToLower().Contains(tbfilter.Text.ToLower()) &&
                        !amod.modelName.ToLower().Contains(tbfilter.Text.ToLower()))
                        continue;
                }
                DataGridViewRow row = new DataGridViewRow();
                row.CreateCells(dgvAirPlanes);
                row.Cells[0].Value = amod.folderName;
                row.Cells[1].Value = amod.atcAirline;
                row.Cells[2].Value = amod.uiVariation;
                row.Cells[3].Value = amod.modelName;
                // Codes are joined with semicolons and the last one is trimmed: ["B738","B737"]
                // gives "B738;B737;" and then "B738;B737"; an empty list leaves the cell null.
                string s = "";
                foreach (String stype in amod.typeMappings)
                {
                    s += (stype + ";");
                }
                if (s.Length > 0)
                    row.Cells[4].Value = s.Substring(0, s.Length - 1);
                dgvAirPlanes.Rows.Add(row);
            }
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
        /// Designer layout; AcceptButton is the Filter button, so pressing Enter in the filter box
        /// runs FillList again.
        /// </summary>
        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AircraftChanger));
            this.buttonSubmit = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.tbAcType = new System.Windows.Forms.TextBox();
            this.tbCurrentModel = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonFilter = new System.Windows.Forms.Button();
            this.tbfilter = new System.Windows.Forms.TextBox();
            this.dgvAirPlanes = new System.Windows.Forms.DataGridView();
            this.folderName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.atcAirline = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.uiVariation = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.model = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TypeMapping = new System.Windows.Forms.DataGridViewTextBoxColumn();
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

    }

}
