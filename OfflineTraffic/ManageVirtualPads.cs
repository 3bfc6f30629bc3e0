/*
 * Lets the user add, edit and delete virtual helipads in a grid whose seven columns map by
 * DataPropertyName onto the fields of the pads in profile.offlineDB.virtualHelipads. Add and
 * Delete change that list first and then rebind the grid through PopulateDataGrid. Cell edits land
 * directly in the bound pad, and CellEndEdit records the pad in editedPads. When the window
 * closes, each recorded pad still in the list is swapped at its index for a new object carrying
 * the same seven field values, and only then is WriteXML called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BellaRia.OfflineTraffic
{
    /// <summary>
    /// Edits the virtual helipads of the offline traffic. The grid is bound directly to
    /// offlineDB.virtualHelipads, so cell edits change the pads in place (an edited pad is renewed
    /// on close); the list is saved with the rest of the profile when the window closes.
    /// </summary>
    public class ManageVirtualPads : Form
    {
        /// <summary>
        /// The Definitions instance whose offlineDB list is both the grid's data source and what
        /// WriteXML saves.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        private DataGridView dgvPads;
        private DataGridViewTextBoxColumn icao;
        private DataGridViewTextBoxColumn latitude;
        private DataGridViewTextBoxColumn longitude;
        private DataGridViewTextBoxColumn altitude;
        private DataGridViewTextBoxColumn headingDegrees;
        private DataGridViewCheckBoxColumn isMilitary;
        private DataGridViewCheckBoxColumn showPadObject;
        private Button bAdd;
        private Button bDelete;
        private Button bClose;

        // Pads whose cells were edited. A pad builds its Node (position, flags) once, on first
        // read, and the offline traffic reads it every second while connected, so an edited pad
        // is replaced on close by a copy that builds its Node from the edited values.
        private List<VirtualHelipad> editedPads = new List<VirtualHelipad>();

        /// <summary>
        /// Stays null because InitializeComponent creates nothing that uses it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ManageVirtualPads()
        {
            InitializeComponent();
            Load += ManageVirtualPads_Load;
            // FormClosing runs for the Close button and for the title bar alike, so both paths
            // swap the edited pads and save.
            FormClosing += ManageVirtualPads_FormClosing;
        }

        void ManageVirtualPads_Load(object sender, EventArgs e)
        {
            PopulateDataGrid();
        }

        void ManageVirtualPads_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Commits a cell still being edited before the profile is written.
            dgvPads.EndEdit();
            foreach (VirtualHelipad pad in editedPads)
            {
                // A pad that was edited and then deleted is no longer found, gives -1 and is
                // skipped.
                int i = profile.offlineDB.virtualHelipads.IndexOf(pad);
                if (i >= 0)
                {
                    // Only the seven fields the grid shows are carried over, so a field added to
                    // both VirtualHelipad and the grid must also be copied here or its edit is
                    // lost on close.
                    VirtualHelipad copy = new VirtualHelipad();
                    copy.icao = pad.icao;
                    copy.latitude = pad.latitude;
                    copy.longitude = pad.longitude;
                    copy.altitude = pad.altitude;
                    copy.headingDegrees = pad.headingDegrees;
                    copy.isMilitary = pad.isMilitary;
                    copy.showPadObject = pad.showPadObject;
                    // Replacing by index keeps the pad's place in the list.
                    profile.offlineDB.virtualHelipads[i] = copy;
                }
            }
            // Runs on every close, even when nothing changed, and never cancels the close.
            profile.WriteXML();
        }

        private void PopulateDataGrid()
        {
            // Clearing DataSource first makes the later assignment of the same list count as a
            // change, so the rows are rebuilt from the list's current contents.
            dgvPads.DataSource = null;
            // A fresh binding context drops the old list position, which may lie past the end of
            // the list after a delete (Mono's grid then throws while binding).
            dgvPads.BindingContext = new BindingContext();
            dgvPads.DataSource = profile.offlineDB.virtualHelipads;
            dgvPads.Refresh();
        }

        /// <summary>
        /// Appends an empty pad and selects its row for editing.
        /// </summary>
        private void bAdd_Click(object sender, EventArgs e)
        {
            // Commits a cell still being edited into its pad before the grid is rebound.
            dgvPads.EndEdit();
            profile.offlineDB.virtualHelipads.Add(new VirtualHelipad());
            PopulateDataGrid();
            // AllowUserToAddRows is off, so there is no trailing blank row and the last row is the
            // new pad. The list has just gained a pad, so last is at least 0.
            int last = dgvPads.Rows.Count - 1;
            // Cells[0] is the ICAO column, the first field to fill in.
            dgvPads.CurrentCell = dgvPads.Rows[last].Cells[0];
        }

        private void bDelete_Click(object sender, EventArgs e)
        {
            // CurrentRow is null when the grid is empty, and then nothing happens.
            if (dgvPads.CurrentRow != null)
            {
                dgvPads.EndEdit();
                // DataBoundItem is the pad object from the list, so Remove deletes that very pad.
                // If the pad is also in editedPads it stays there but is skipped on close.
                VirtualHelipad pad = dgvPads.CurrentRow.DataBoundItem as VirtualHelipad;
                if (pad != null)
                {
                    profile.offlineDB.virtualHelipads.Remove(pad);
                    PopulateDataGrid();
                }
            }
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs after each committed cell edit; column 0 is the ICAO column.
        /// </summary>
        private void dgvPads_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // ICAO codes are stored in upper case. A null cell is left as it is.
            if (e.ColumnIndex == 0 && dgvPads.Rows[e.RowIndex].Cells[0].Value != null) dgvPads.Rows[e.RowIndex].Cells[0].Value = dgvPads.Rows[e.RowIndex].Cells[0].Value.ToString().ToUpper();
            // Each pad is recorded only once, however many of its cells change.
            VirtualHelipad pad = dgvPads.Rows[e.RowIndex].DataBoundItem as VirtualHelipad;
            if (pad != null && !editedPads.Contains(pad)) editedPads.Add(pad);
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
            this.dgvPads = new System.Windows.Forms.DataGridView();
            this.icao = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.latitude = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.longitude = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.altitude = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.headingDegrees = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.isMilitary = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.showPadObject = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.bAdd = new System.Windows.Forms.Button();
            this.bDelete = new System.Windows.Forms.Button();
            this.bClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPads)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvPads
            // 
            this.dgvPads.AllowUserToAddRows = false;
            this.dgvPads.AllowUserToDeleteRows = false;
            this.dgvPads.AutoGenerateColumns = false;
            this.dgvPads.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvPads.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.icao,
            this.latitude,
            this.longitude,
            this.altitude,
            this.headingDegrees,
            this.isMilitary,
            this.showPadObject});
            this.dgvPads.Location = new System.Drawing.Point(12, 12);
            this.dgvPads.MultiSelect = false;
            this.dgvPads.Name = "dgvPads";
            this.dgvPads.RowHeadersVisible = false;
            this.dgvPads.Size = new System.Drawing.Size(560, 340);
            this.dgvPads.TabIndex = 0;
            this.dgvPads.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvPads_CellEndEdit);
            // 
            // icao
            // 
            this.icao.DataPropertyName = "icao";
            this.icao.HeaderText = "ICAO";
            this.icao.MaxInputLength = 4;
            this.icao.Name = "icao";
            this.icao.Width = 60;
            // 
            // latitude
            // 
            this.latitude.DataPropertyName = "latitude";
            this.latitude.HeaderText = "Latitude";
            this.latitude.Name = "latitude";
            this.latitude.Width = 90;
            // 
            // longitude
            // 
            this.longitude.DataPropertyName = "longitude";
            this.longitude.HeaderText = "Longitude";
            this.longitude.Name = "longitude";
            this.longitude.Width = 90;
            // 
            // altitude
            // 
            this.altitude.DataPropertyName = "altitude";
            this.altitude.HeaderText = "Altitude (ft)";
            this.altitude.Name = "altitude";
            this.altitude.Width = 75;
            // 
            // headingDegrees
            // 
            this.headingDegrees.DataPropertyName = "headingDegrees";
            this.headingDegrees.HeaderText = "Heading";
            this.headingDegrees.Name = "headingDegrees";
            this.headingDegrees.Width = 65;
            // 
            // isMilitary
            // 
            this.isMilitary.DataPropertyName = "isMilitary";
            this.isMilitary.HeaderText = "Is military";
            this.isMilitary.Name = "isMilitary";
            this.isMilitary.Width = 70;
            // 
            // showPadObject
            // 
            this.showPadObject.DataPropertyName = "showPadObject";
            this.showPadObject.HeaderText = "Show pad";
            this.showPadObject.Name = "showPadObject";
            this.showPadObject.Width = 70;
            // 
            // bAdd
            // 
            this.bAdd.Location = new System.Drawing.Point(12, 364);
            this.bAdd.Name = "bAdd";
            this.bAdd.Size = new System.Drawing.Size(120, 31);
            this.bAdd.TabIndex = 1;
            this.bAdd.Text = "Add helipad";
            this.bAdd.UseVisualStyleBackColor = true;
            this.bAdd.Click += new System.EventHandler(this.bAdd_Click);
            // 
            // bDelete
            // 
            this.bDelete.Location = new System.Drawing.Point(144, 364);
            this.bDelete.Name = "bDelete";
            this.bDelete.Size = new System.Drawing.Size(120, 31);
            this.bDelete.TabIndex = 2;
            this.bDelete.Text = "Delete helipad";
            this.bDelete.UseVisualStyleBackColor = true;
            this.bDelete.Click += new System.EventHandler(this.bDelete_Click);
            // 
            // bClose
            // 
            this.bClose.Location = new System.Drawing.Point(452, 364);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(120, 31);
            this.bClose.TabIndex = 3;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // ManageVirtualPads
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 407);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.bDelete);
            this.Controls.Add(this.bAdd);
            this.Controls.Add(this.dgvPads);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageVirtualPads";
            this.Text = "Manage virtual helipads";
            ((System.ComponentModel.ISupportInitialize)(this.dgvPads)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
