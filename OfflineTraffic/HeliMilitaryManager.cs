/*
 * Keeps three model lists held in a shared profile: helicopters, military airplanes and GA
 * airplanes. The category radio buttons pick which list the grid shows and edits, and every switch
 * rebinds the grid through PopulateDataGrid. A scan fills the tree view, and a node whose text has
 * a title before " | " becomes a model that AddAircraft builds from the entry fields and appends
 * to the chosen list. A right click on a grid row records its index, so the Delete menu removes
 * that entry from the same list.
 */
using System;
using System.Windows.Forms;

namespace BellaRia.OfflineTraffic
{
    public partial class HeliMilitaryManager : Form
    {
        SimObjectFinder soFinder;

        public HeliMilitaryManager()
        {
            InitializeComponent();
            // The finder writes into treeView1 and progressBar1, so it must be built after
            // InitializeComponent creates them.
            soFinder = new SimObjectFinder(treeView1, progressBar1);
            // Add stays off until AfterSelect sees a node that carries a title.
            buttonAddModel.Enabled = false;
            Load += HeliMilitaryManager_Load;
            rbMelbetraFm.Checked = !profile.UseSimHeliFlightModel;
            rbSimFm.Checked = profile.UseSimHeliFlightModel;
            // With the simulator choice disabled and Melbetra checked last, the form opens on
            // Melbetra whatever the profile holds.
            rbSimFm.Enabled = false;
            rbMelbetraFm.Checked = true;
        }

        void HeliMilitaryManager_Load(object sender, EventArgs e)
        {
            PopulateDataGrid();
        }

        private void buttonScan_Click(object sender, EventArgs e)
        {
            soFinder.Scan();
            // Expands the first root so scan results show at once; the guard covers a scan that
            // found nothing.
            if (treeView1.Nodes.Count > 0) { treeView1.Nodes[0].Expand(); }
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void treeView1_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (treeView1.SelectedNode != null)
            {
                // The title is the text before the first " | ", so "Model A | folder" gives "Model
                // A"; index > 0 rejects nodes without the separator and nodes that start with it.
                int index = treeView1.SelectedNode.Text.IndexOf(" | ");
                if (index > 0)
                {
                    AddAircraft(treeView1.SelectedNode.Text.Substring(0, index));
                }
            }
        }

        public void AddAircraft(string title)
        {
            if (title != null && title.Length > 0)
            {
                // ICAO code and preference are taken as typed, at most four characters each, and
                // may be empty.
                OfflineModel o = new OfflineModel(title, tbIcaoCode.Text, tbIcaoPref.Text, cbMilitary.Checked);
                // The three category buttons share the form as parent, so only one is checked and
                // the model lands in one list.
                if (rbHelos.Checked)
                {
                    profile.offlineDB.helicopters.Add(o);
                }
                if (rbMilitary.Checked)
                {
                    profile.offlineDB.militaryplanes.Add(o);
                }
                if (rbGAPlanes.Checked) {
                    profile.offlineDB.gaplanes.Add(o);
                }

                PopulateDataGrid();
            }
        }

        /// <summary>
        /// Index into the list currently shown, set on right click and read by the Delete command.
        /// </summary>
        private int rowIndex;

        private void buttonAddModel_Click(object sender, EventArgs e)
        {
            // Passing nulls works because the double-click handler reads only the tree's selected
            // node.
            treeView1_NodeMouseDoubleClick(null, null);
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (treeView1.SelectedNode != null && treeView1.SelectedNode.Text.IndexOf(" | ") > 0)
            {
                buttonAddModel.Enabled = true;
            }
            else
            {
                buttonAddModel.Enabled = false;
            }
        }

        private void PopulateDataGrid()
        {
            dgvModels.DataSource = null;
            // A fresh binding context drops the old list position, which may lie past the end of
            // the list after a delete (Mono's grid then throws while binding).
            dgvModels.BindingContext = new BindingContext();
            if (rbHelos.Checked)
            {
                dgvModels.DataSource = profile.offlineDB.helicopters;
            }
            if (rbMilitary.Checked)
            {
                dgvModels.DataSource = profile.offlineDB.militaryplanes;
            }
            if (rbGAPlanes.Checked)
            {
                dgvModels.DataSource = profile.offlineDB.gaplanes;
            }

            // Add titles to DataGridView columns
            dgvModels.Columns[0].Width = 280;
            // Indexes 0 to 3 follow the designer's column order: title, ICAO, airport preference,
            // military flag.
            dgvModels.Columns[0].HeaderText = "Model title";
            dgvModels.Columns[1].Width = 60;
            dgvModels.Columns[1].HeaderText = "ICAO";
            dgvModels.Columns[2].Width = 60;
            dgvModels.Columns[2].HeaderText = "AP pref";
            dgvModels.Columns[3].Width = 60;
            dgvModels.Columns[3].HeaderText = "Is military";

            dgvModels.Refresh();
        }

        private void rbHelos_Click(object sender, EventArgs e)
        {
            PopulateDataGrid();
        }

        /// <summary>
        /// Wired to the military airplanes button.
        /// </summary>
        private void radioButton1_Click(object sender, EventArgs e)
        {
            PopulateDataGrid();
        }

        private void dgvModels_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Header cells report row index -1, so only right clicks on data rows open the menu.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
            {
                // Remember the clicked row for the delete command
                rowIndex = e.RowIndex;
                //  Context menu 
                contextMenuStrip1.Show(dgvModels, e.Location);
                contextMenuStrip1.Show(Cursor.Position);
            }
        }

        private void contextMenuStrip1_Click(object sender, EventArgs e)
        {
            // The grid is bound to this same list, so the stored row index points at the entry the
            // user clicked.
            if (rbHelos.Checked) profile.offlineDB.helicopters.RemoveAt(rowIndex);
            if (rbMilitary.Checked) profile.offlineDB.militaryplanes.RemoveAt(rowIndex);
            if (rbGAPlanes.Checked) profile.offlineDB.gaplanes.RemoveAt(rowIndex);
            PopulateDataGrid();
        }

        private void dgvModels_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Upper-cases the edited value, so "abcd" becomes "ABCD"; empty cells with a null
            // value are left alone.
            if (dgvModels.Rows[e.RowIndex].Cells[e.ColumnIndex].Value != null) dgvModels.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = dgvModels.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString().ToUpper();
        }

        /// <summary>
        /// Wired to the GA airplanes button.
        /// </summary>
        private void radioButton2_Click(object sender, EventArgs e)
        {
            PopulateDataGrid();
        }

        private void rbMelbetraFm_Click(object sender, EventArgs e)
        {
            // The simulator model is used only when Melbetra is unchecked.
            profile.UseSimHeliFlightModel = !rbMelbetraFm.Checked;
        }

        private void rbSimFm_Click(object sender, EventArgs e)
        {

        }
    }
}
