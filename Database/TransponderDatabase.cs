/*
 * Shows each remembered transponder assignment as one read-only grid row, and rebuilds that grid
 * on load, on each activation and after each change or delete. Every row carries its
 * Icao24Assignment in Tag, so the buttons act on the object itself rather than on the cell text.
 * The selection is restored by object identity across rebuilds. Change opens AircraftChanger as a
 * modal dialog on the selected object, while Delete removes the object from the profile's list and
 * writes the profile at once.
 */
using System;
using System.Windows.Forms;

namespace BellaRia.Database
{
    /// <summary>
    /// Lists the remembered transponder assignments (icao24 code, type and model title) and lets
    /// the user replace an entry's model through AircraftChanger or delete an entry.
    /// </summary>
    public class TransponderDatabase : Form
    {
        /// <summary>
        /// The Definitions instance whose transponderDB list fills the grid and whose WriteXML
        /// saves deletions.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        private DataGridView dgvAssignments;
        private DataGridViewTextBoxColumn icao24;
        private DataGridViewTextBoxColumn typeIcao;
        private DataGridViewTextBoxColumn title;
        private Button bChange;
        private Button bDelete;
        private Button bClose;

        /// <summary>
        /// Stays null because InitializeComponent creates nothing that uses it, so Dispose skips
        /// it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public TransponderDatabase()
        {
            InitializeComponent();
            // Load and Activated both call FillList, so on first show the grid may be built twice;
            // that is harmless because FillList clears all rows before adding.
            this.Load += new EventHandler(TransponderDatabase_Load);
            // AircraftChanger activates this form by its Name when it closes; the list is rebuilt
            // on every activation, so a replaced model shows up.
            this.Activated += new EventHandler(TransponderDatabase_Activated);
        }

        private void TransponderDatabase_Load(object sender, EventArgs e)
        {
            FillList();
        }

        private void TransponderDatabase_Activated(object sender, EventArgs e)
        {
            FillList();
        }

        /// <summary>
        /// Rebuilds the grid from the assignment list; each row keeps its assignment in Tag. A
        /// previously selected assignment that is still listed stays selected.
        /// </summary>
        private void FillList()
        {
            // Read before Rows.Clear, which drops the selection. It is matched again by reference,
            // so an assignment that is no longer in the list is not reselected.
            Icao24Assignment selected = GetSelectedAssignment();
            dgvAssignments.Rows.Clear();
            foreach (Icao24Assignment assi in profile.transponderDB.TransponderAssignments)
            {
                DataGridViewRow row = new DataGridViewRow();
                // CreateCells gives one cell per grid column in the order icao24, typeIcao, title,
                // which the index-based assignments below rely on.
                row.CreateCells(dgvAssignments);
                // Codes from RealTraffic are stored as decimal numbers and shown in hex; codes
                // stored in another form (hex or callsign) are shown as they are.
                long code;
                // A null icao24 fails TryParse and leaves the cell blank.
                row.Cells[0].Value = long.TryParse(assi.icao24, out code) ? assi.Icao24Str : assi.icao24;
                row.Cells[1].Value = assi.typeIcao;
                row.Cells[2].Value = assi.title;
                // GetSelectedAssignment and the reselection loop below both read the assignment
                // back from Tag.
                row.Tag = assi;
                dgvAssignments.Rows.Add(row);
            }
            if (selected != null)
            {
                // Clears any row the grid selected by itself while rows were added. If no row
                // matches, nothing stays selected.
                dgvAssignments.ClearSelection();
                foreach (DataGridViewRow row in dgvAssignments.Rows)
                {
                    if (row.Tag == selected)
                    {
                        dgvAssignments.CurrentCell = row.Cells[0];
                        row.Selected = true;
                    }
                }
            }
        }

        private Icao24Assignment GetSelectedAssignment()
        {
            // With MultiSelect off and FullRowSelect, at most one row is selected, so index 0 is
            // that row. The method returns null when nothing is selected.
            if (dgvAssignments.SelectedRows != null && dgvAssignments.SelectedRows.Count > 0)
            {
                return dgvAssignments.SelectedRows[0].Tag as Icao24Assignment;
            }
            return null;
        }

        /// <summary>
        /// AircraftChanger changes the assignment in place and saves the profile itself.
        /// </summary>
        private void bChange_Click(object sender, EventArgs e)
        {
            // Nothing happens when no row is selected.
            Icao24Assignment assi = GetSelectedAssignment();
            if (assi != null)
            {
                AircraftChanger changer = new AircraftChanger(assi);
                changer.StartPosition = FormStartPosition.CenterParent;
                // ShowDialog blocks until AircraftChanger closes, so the FillList below sees its
                // edit.
                changer.ShowDialog(this);
                // Activated may not be raised where no window manager hands the focus back.
                FillList();
            }
        }

        private void bDelete_Click(object sender, EventArgs e)
        {
            Icao24Assignment assi = GetSelectedAssignment();
            if (assi != null)
            {
                // After removal FillList finds no row for the deleted object, so the grid ends
                // with no selection.
                profile.transponderDB.TransponderAssignments.Remove(assi);
                // The deletion is saved at once; closing this window does not undo it.
                profile.WriteXML();
                FillList();
            }
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            // Closing saves nothing itself, because deletes and model changes were already written
            // when they were made.
            Close();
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
            this.dgvAssignments = new System.Windows.Forms.DataGridView();
            this.icao24 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.typeIcao = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.title = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.bChange = new System.Windows.Forms.Button();
            this.bDelete = new System.Windows.Forms.Button();
            this.bClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAssignments)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvAssignments
            // 
            this.dgvAssignments.AllowUserToAddRows = false;
            this.dgvAssignments.AllowUserToDeleteRows = false;
            this.dgvAssignments.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvAssignments.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.icao24,
            this.typeIcao,
            this.title});
            this.dgvAssignments.Location = new System.Drawing.Point(12, 12);
            this.dgvAssignments.MultiSelect = false;
            this.dgvAssignments.Name = "dgvAssignments";
            this.dgvAssignments.ReadOnly = true;
            this.dgvAssignments.RowHeadersVisible = false;
            this.dgvAssignments.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvAssignments.Size = new System.Drawing.Size(576, 340);
            this.dgvAssignments.TabIndex = 0;
            // 
            // icao24
            // 
            this.icao24.HeaderText = "ICAO24";
            this.icao24.Name = "icao24";
            this.icao24.ReadOnly = true;
            this.icao24.Width = 80;
            // 
            // typeIcao
            // 
            this.typeIcao.HeaderText = "Type";
            this.typeIcao.Name = "typeIcao";
            this.typeIcao.ReadOnly = true;
            this.typeIcao.Width = 80;
            // 
            // title
            // 
            this.title.HeaderText = "Model title";
            this.title.Name = "title";
            this.title.ReadOnly = true;
            this.title.Width = 390;
            // 
            // bChange
            // 
            this.bChange.Location = new System.Drawing.Point(12, 364);
            this.bChange.Name = "bChange";
            this.bChange.Size = new System.Drawing.Size(120, 31);
            this.bChange.TabIndex = 1;
            this.bChange.Text = "Change model";
            this.bChange.UseVisualStyleBackColor = true;
            this.bChange.Click += new System.EventHandler(this.bChange_Click);
            // 
            // bDelete
            // 
            this.bDelete.Location = new System.Drawing.Point(144, 364);
            this.bDelete.Name = "bDelete";
            this.bDelete.Size = new System.Drawing.Size(120, 31);
            this.bDelete.TabIndex = 2;
            this.bDelete.Text = "Delete";
            this.bDelete.UseVisualStyleBackColor = true;
            this.bDelete.Click += new System.EventHandler(this.bDelete_Click);
            // 
            // bClose
            // 
            this.bClose.Location = new System.Drawing.Point(468, 364);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(120, 31);
            this.bClose.TabIndex = 3;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // TransponderDatabase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 407);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.bDelete);
            this.Controls.Add(this.bChange);
            this.Controls.Add(this.dgvAssignments);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TransponderDatabase";
            this.Text = "Transponder assignments";
            ((System.ComponentModel.ISupportInitialize)(this.dgvAssignments)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
