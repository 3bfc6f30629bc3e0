/*
 * Lets the user replace the title and type code stored on one Icao24Assignment by picking a row
 * from the AI model list in the shared Definitions instance. The constructor shows the current
 * type and title, Load fills the grid, and the filter button refills it with only the matching
 * models. Submitting, by button or by double-click, copies the selected row's model name and code
 * column into the assignment, writes the profile XML and closes the form. On closing, focus goes
 * to the open form named "TransponderDatabase".
 */
using System;
using System.Windows.Forms;

namespace BellaRia.Database
{  
    public partial class AircraftChanger : Form
    {
        /// <summary>
        /// The chosen model's values are written into this object and then saved through
        /// Definitions.Instance.WriteXML.
        /// </summary>
        private Icao24Assignment assi;
        private Definitions profile = Definitions.Instance;

        public AircraftChanger(Icao24Assignment farassi)
        {
            InitializeComponent();
            assi = farassi;
            tbAcType.Text = assi.typeIcao;
            tbCurrentModel.Text = assi.title;

            Load += new System.EventHandler(this.AircraftFinder_Load);
            FormClosing += new FormClosingEventHandler(this.ProfileForm_FormClosing);
        }

        private void AircraftFinder_Load(Object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            FillList();
            Cursor.Current = Cursors.Default;
        }

        private void ProfileForm_FormClosing(Object sender, FormClosingEventArgs e)
        {
            // The form is found through Application.OpenForms by its Name, not by its caption.
            Application.OpenForms["TransponderDatabase"].Activate();
        }

        private void buttonSubmit_Click(object sender, EventArgs e)
        {
            // Only the first selected row is used. With no selection, or with an empty model cell,
            // nothing is changed and the form stays open.
            if (dgvAirPlanes.SelectedRows != null && dgvAirPlanes.SelectedRows.Count > 0)
            {
                DataGridViewRow row = dgvAirPlanes.SelectedRows[0];
                // Column 3 holds the model name and column 4 the joined type codes, in the order
                // FillList writes them.
                DataGridViewCell cell = row.Cells[3];
                if (cell != null)
                {
                    if (cell.Value != null)
                    {
                        string title = row.Cells[3].Value.ToString();
                        if (title != null && title.Length > 0)
                        {
                            // If the code cell is empty, typeMapping stays null and the
                            // assignment's type is set to null rather than kept.
                            string typeMapping = null;
                            cell = row.Cells[4];
                            if (cell != null)
                            {
                                if (cell.Value != null)
                                {
                                    typeMapping = row.Cells[4].Value.ToString();
                                }
                            }
                            assi.typeIcao = typeMapping;
                            assi.title = title;
                            Definitions.Instance.WriteXML();
                            Close();
                        }
                    }
                }
            }
        }


        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void dgvAirPlanes_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A double-click on the column header gives a row index of -1 and is ignored.
            int rowIndex = e.RowIndex;
            if (rowIndex >= 0)
            {

                dgvAirPlanes.ClearSelection();
                dgvAirPlanes.Rows[rowIndex].Selected = true;
                // Makes the clicked row the only selection and then reuses the Replace path, so a
                // double-click acts like the button.
                buttonSubmit_Click(null, null);
            }
        }

        private void buttonFilter_Click(object sender, EventArgs e)
        {
            FillList();
        }

        /// <summary>
        /// Rebuilds the grid from all models in profile.aiDB.models. A model is kept when the
        /// filter is empty or when the filter appears, ignoring case, in its folder, airline,
        /// variation or model name. For example, the filter "dlh" matches an airline of "DLH".
        /// </summary>
        private void FillList()
        {
            dgvAirPlanes.Rows.Clear();
            foreach (AiModel model in profile.aiDB.models)
            {
                if (tbfilter.Text == null || tbfilter.Text.Length == 0 
                    || model.folderName.ToLower().Contains(tbfilter.Text.ToLower())
                    || model.atcAirline.ToLower().Contains(tbfilter.Text.ToLower()) 
                    || model.uiVariation.ToLower().Contains(tbfilter.Text.ToLower()) 
                    || model.modelName.ToLower().Contains(tbfilter.Text.ToLower()))
                {
                    DataGridViewRow row = new DataGridViewRow();
                    row.CreateCells(dgvAirPlanes);
                    row.Cells[0].Value = model.folderName;
                    row.Cells[1].Value = model.atcAirline;
                    row.Cells[2].Value = model.uiVariation;
                    row.Cells[3].Value = model.modelName;
                    // Type codes are joined with ';' and the trailing separator is cut off, so
                    // ["B738","B737"] gives "B738;B737". A model with no codes leaves the cell
                    // empty.
                    string mappings = "";
                    foreach (string mapping in model.typeMappings)
                    {
                        mappings = mappings + mapping + ";";
                    }
                    if (mappings.Length > 0)
                    {
                        row.Cells[4].Value = mappings.Substring(0, mappings.Length - 1);
                    }
                    dgvAirPlanes.Rows.Add(row);
                }
            }
        }
    }
}
