/*
 * Dialog that lets the user pick a replacement AI model for one aircraft. Only one instance is
 * kept, through Instance, and closing or cancelling resets it to null so the next access builds a
 * fresh form. Initialize must be called before the form is used: it stores the aircraft's
 * identity, prefills the filter with the airline name and fills the grid. Submitting reads the
 * model title and the optional type mappings from the selected row. It records the assignment in
 * Definitions, saves it, asks MainDialog to swap the model and closes.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace BellaRia
{
    public partial class AircraftFinder : Form
    {
        private Definitions profile = Definitions.Instance;
        private static AircraftFinder instance = null;

        /// <summary>
        /// Object id of the aircraft being edited, passed back to MainDialog on submit.
        /// </summary>
        private uint currentObjectId;

        private string airlineIcao;
        private string icao24Code;

        private AircraftFinder()
        {
            InitializeComponent();

            FormClosing += new FormClosingEventHandler(ProfileForm_FormClosing);
        }

        public void Initialize(AiAircraft acpar)
        {
            icao24Code = acpar.icao24;
            tbAcType.Text = acpar.DisplayedType();
            tbCurrentModel.Text = acpar.title;
            currentObjectId = acpar.objectId;
            // Prefilling the filter means the first list shows only models whose texts contain the
            // airline name.
            tbfilter.Text = acpar.airline.Name;    // Name der Airline
            airlineIcao = acpar.airline.ICAO;
            // The wait cursor is shown only while the grid is rebuilt.
            Cursor.Current = Cursors.WaitCursor;
            FillList();
            Cursor.Current = Cursors.Default;
        }

        public static AircraftFinder Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AircraftFinder();
                }
                return instance;
            }
        }

        private void ProfileForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cleared here so that Instance creates a new form next time instead of returning this
            // closed one.
            instance = null;
            // Activate parent form
            Application.OpenForms["MainDialog"].Activate();
        }

        private void buttonSubmit_Click(object sender, EventArgs e)
        {
            // With no selected row, or an empty model cell, the click does nothing and the form
            // stays open.
            if (dgvAirPlanes.SelectedRows != null && dgvAirPlanes.SelectedRows.Count > 0)
            {
                DataGridViewRow row = dgvAirPlanes.SelectedRows[0];
                var Cell = row.Cells[3];
                if (Cell != null && Cell.Value != null)
                {
                    string model = row.Cells[3].Value.ToString();
                    if (model != null && model.Length > 0)
                    {
                        string icaocode = null; // if was not changed, keep it null (=do not replace)
                        Cell = row.Cells[4];
                        // Relink undefined aircraft to ICAO code: Multiple shared objects for multiple ICAO codes can exist
                        if (Cell != null && Cell.Value != null)
                        {
                            // Column 4 holds all of the model's mappings joined by ';', for
                            // example "A320;A321", and the whole string is passed on as one value.
                            icaocode = row.Cells[4].Value.ToString();
                        }
                        // The assignment is added before WriteXML so that the saved file includes
                        // it; the main dialog is updated only after that.
                        Definitions.Instance.AddIcao24Assignment(icao24Code, icaocode, model);
                        Definitions.Instance.WriteXML();
                        MainDialog.Instance.ChangeModelForAircraft(currentObjectId, model, icaocode);
                        Close();
                    }
                }
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            instance = null;
            Close();
        }

        private void dgvAirPlanes_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A double-click on the column header gives RowIndex -1 and is ignored.
            int row = e.RowIndex;
            if (row >= 0)
            {
                dgvAirPlanes.ClearSelection();
                dgvAirPlanes.Rows[row].Selected = true;
                // The selection is forced to the clicked row first, because submit always acts on
                // the first selected row; it ignores its sender and event arguments.
                buttonSubmit_Click(null, null);
            }
        }

        private void buttonFilter_Click(object sender, EventArgs e)
        {
            FillList();
        }

        /// <summary>
        /// Rebuilds the grid from every model in the AI database. The filter is a case-insensitive
        /// substring test on the folder, airline, variation and model name, and an empty filter
        /// shows all models. For example, "lufthansa" matches an atcAirline of "Lufthansa".
        /// </summary>
        private void FillList()
        {
            dgvAirPlanes.Rows.Clear();
            foreach (AiModel aiModel in profile.aiDB.models)
            {
                if ((tbfilter.Text == null || tbfilter.Text.Length == 0) ||
                    aiModel.folderName.ToLower().Contains(tbfilter.Text.ToLower()) ||
                    aiModel.atcAirline.ToLower().Contains(tbfilter.Text.ToLower()) ||
                    aiModel.uiVariation.ToLower().Contains(tbfilter.Text.ToLower()) ||
                    aiModel.modelName.ToLower().Contains(tbfilter.Text.ToLower()))
                {
                    DataGridViewRow row = new DataGridViewRow();
                    row.CreateCells(dgvAirPlanes);
                    row.Cells[0].Value = aiModel.folderName;
                    row.Cells[1].Value = aiModel.atcAirline;
                    row.Cells[2].Value = aiModel.uiVariation;
                    row.Cells[3].Value = aiModel.modelName;
                    // Each mapping is followed by ';', and the last ';' is then cut off, so
                    // {"A320","A321"} becomes "A320;A321". With no mappings the cell stays null,
                    // and submit then passes a null ICAO code.
                    string mappings = "";
                    foreach (var mapping in aiModel.typeMappings)
                    {
                        mappings += mapping + ";";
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
