/*
 * Edits the AI aircraft model database kept in the shared Definitions profile, in a top-most
 * dialog with two grids. The left grid holds one row per model: folder, atc_airline, ui_variation,
 * title, ICAO type mapping, ICAO airline mapping and a hidden parking-types column. The right grid
 * lists aircraft-type or airline codes, and a code can be assigned to the selected models by
 * double-clicking it. Checking a library radio button reloads that library's database into the
 * grid. A folder scan parses aircraft.cfg or sim.cfg [fltsim] sections into Livery records and
 * merges them by title, and Map fills empty mappings by fuzzy string scores against the code
 * tables. Save rebuilds the profile's model list from the grid rows and writes it, and the single
 * dialog from Instance is dropped whenever it closes.
 */
namespace BellaRia
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using BellaRia.Database;
    using BellaRia.OfflineTraffic;

    /// <summary>
    /// This class edits the aircraft.txt - file: It lists the installed models and the respective assignments, and provides a scan function
    /// to rescan the AI folder.
    /// </summary>
    public class AircraftDatabase : Form
    {
        /// <summary>
        /// Backing field for Instance. It is null while no dialog exists, because both the Close
        /// button and FormClosing reset it.
        /// </summary>
        private static AircraftDatabase instance;
        /// <summary>
        /// Shared profile that owns the model database, the code tables, the broken-model list and
        /// the settings this dialog reads and writes. It is taken once when the form is built.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        // Lists the models data. Will be read from truth
        private List<Livery> liveryData;

        // Unsaved changes
        private bool changes = false;

        // which row has the mouse hovering
        private int currentMouseOverRow;

        /// <summary>
        /// Set by any edit in the code grid and read by Save, which then writes the code tables as
        /// well as the model list. Save clears it once the tables are written.
        /// </summary>
        private bool icaoDbChanged = false;

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox textBoxSource;
        private System.Windows.Forms.Button buttonExplorerOne;
        private System.Windows.Forms.Button buttonSubmit;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button buttonScan;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.DataGridView dgvAirPlanes;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radioButtonCustom;
        private System.Windows.Forms.RadioButton radioButtonWoai;
        private System.Windows.Forms.RadioButton radioButtonUt2;
        private System.Windows.Forms.RadioButton radioButtonMt6;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.DataGridView dgvIcao;
        private System.Windows.Forms.GroupBox gbAddModels;
        private System.Windows.Forms.DataGridViewTextBoxColumn ICAO;
        private System.Windows.Forms.DataGridViewTextBoxColumn Description;
        private System.Windows.Forms.Button buttonClear;
        private System.Windows.Forms.Button buttonDefault;
        private System.Windows.Forms.PictureBox pictureBoxModelDB;
        private System.Windows.Forms.RadioButton rbAirline;
        private System.Windows.Forms.RadioButton rbType;
        private System.Windows.Forms.TextBox tbfilter;
        private System.Windows.Forms.Button buttonFilter;
        private System.Windows.Forms.RadioButton radioButtonUtl;
        private System.Windows.Forms.RadioButton radioButtonBvai;
        private System.Windows.Forms.Button buttonMap;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem duplicateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.Button bSimAiNetworked;
        private System.Windows.Forms.RadioButton radioButtonFlai;
        private System.Windows.Forms.Button bRemoveDuplicate;
        private System.Windows.Forms.CheckBox cbLongNames;
        private System.Windows.Forms.CheckBox cbFlightInfo;
        private System.Windows.Forms.RadioButton radioButtonAigaim;
        private System.Windows.Forms.Button bCloseAddPanel;
        private System.Windows.Forms.GroupBox gbOpenAddPanel;
        private System.Windows.Forms.Button bOpenAddPanel;
        private System.Windows.Forms.ToolStripMenuItem resetToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem markAsBrokenToolStripMenuItem;
        private System.Windows.Forms.Button bResetBroken;
        private System.Windows.Forms.Button bTransponderDb;
        private System.Windows.Forms.DataGridViewTextBoxColumn folderName;
        private System.Windows.Forms.DataGridViewTextBoxColumn atcAirline;
        private System.Windows.Forms.DataGridViewTextBoxColumn uiVariation;
        private System.Windows.Forms.DataGridViewTextBoxColumn model;
        private System.Windows.Forms.DataGridViewTextBoxColumn TypeMapping;
        private System.Windows.Forms.DataGridViewTextBoxColumn ICAOAirline;
        private System.Windows.Forms.DataGridViewTextBoxColumn Parkings;
        private Button bHelMil;
        private Button bVirtualHelipads;
        /// <summary>
        /// Container for non-control components such as the context menu; Dispose releases it.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Builds the controls, wires the grid and close events, then loads the grid and the code
        /// list through the CheckedChanged events that checking the radio buttons raises. The
        /// handlers must be attached before those buttons are checked.
        /// </summary>
        public AircraftDatabase()
        {
            this.InitializeComponent();
            // The scan folder starts at the profile's SimObjectsDir. The text box is read-only, so
            // only the folder browser changes it.
            this.textBoxSource.Text = this.profile.SimObjectsDir;
            // These grid events are wired here and not in InitializeComponent, which wires only
            // the code grid's own events.
            this.dgvAirPlanes.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DgvAirPlanes_MouseDown);
            this.dgvAirPlanes.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.DgvAirPlanes_CellEndEdit);
            this.dgvIcao.MouseDoubleClick += new MouseEventHandler(dgvIcao_DoubleClicked);
            this.FormClosing += new FormClosingEventHandler(this.ProfileForm_FormClosing);

            // Checking a radio button raises radioButton_CheckedChanged, which reads the aircraft
            // database and fills the grid. Loading therefore happens here and not in a separate
            // call.
            if (this.profile.AiModelsType == Definitions.MT6_MODELS) this.radioButtonMt6.Checked = true;
            if (this.profile.AiModelsType == Definitions.UT2_MODELS) this.radioButtonUt2.Checked = true;
            if (this.profile.AiModelsType == Definitions.UTLIVE_MODELS) this.radioButtonUtl.Checked = true;
            if (this.profile.AiModelsType == Definitions.WOAI_MODELS) this.radioButtonWoai.Checked = true;
            if (this.profile.AiModelsType == Definitions.BVAI_MODELS) this.radioButtonBvai.Checked = true;
            if (this.profile.AiModelsType == Definitions.FLAI_MODELS) this.radioButtonFlai.Checked = true;
            if (this.profile.AiModelsType == Definitions.AIGAIM_MODELS) this.radioButtonAigaim.Checked = true;
            if (this.profile.AiModelsType == Definitions.CUSTOM_MODELS) this.radioButtonCustom.Checked = true;

            // Sets the logo directly as well, because radioButton_CheckedChanged does not run when
            // the stored library type matches none of the radio buttons.
            this.SetModelDbImage();
            // Raises rbICAO_CheckedChanged, which fills the code list with aircraft types first.
            this.rbType.Checked = true; //matching ICAO type
            // The check boxes only mirror the profile here. Their Click handlers write the values
            // back, and setting Checked from code does not raise Click.
            this.cbLongNames.Checked = this.profile.UseLongAirlineNames;
            this.cbFlightInfo.Checked = this.profile.AddFlightInfo;
            this.pictureBoxModelDB.MouseEnter += new EventHandler(this.pictureBox_MouseEnter);
            this.pictureBoxModelDB.MouseLeave += new EventHandler(this.pictureBox_MouseLeave);

            // The collapsed and expanded add panels share one location, and only one of them is
            // shown at a time.
            this.gbAddModels.Visible = false;
            this.gbOpenAddPanel.Visible = true;

            // Reset all broken models is enabled only when the profile lists at least one broken
            // model. A null list counts as empty.
            if (profile.aiDB.brokenModels == null || profile.aiDB.brokenModels.Count == 0)
            {
                this.bResetBroken.Enabled = false;
            }
            else
            {
                this.bResetBroken.Enabled = true;
            }

            // Set last so that nothing the constructor did counts as an unsaved change.
            this.changes = false;
            this.buttonSubmit.Enabled = false;
            // Restores the cursor that the radio-button reload set to waiting.
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Any committed cell edit in the model grid marks the list as unsaved and enables Save.
        /// The flag test limits the button update to the first edit.
        /// </summary>
        private void DgvAirPlanes_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (!changes)
            {
                changes = true;
                this.buttonSubmit.Enabled = true;
            }
        }

        /// <summary>
        /// Sets up the context menu for each right click so that it appears only over a row, with
        /// Reset or Mark as broken enabled according to the row's colour.
        /// </summary>
        private void DgvAirPlanes_MouseDown(object sender, MouseEventArgs e)
        {
            // The menu is detached first, so a click outside any row leaves the grid with no menu
            // at all.
            this.dgvAirPlanes.ContextMenuStrip = null;
            currentMouseOverRow = -1;
            if (e.Button == MouseButtons.Right)
            {
                // Stored so that contextMenuStrip1_ItemClicked knows which row the menu was opened
                // on. A value of -1 means no row was hit, and the click handler ignores it.
                currentMouseOverRow = this.dgvAirPlanes.HitTest(e.X, e.Y).RowIndex;
                if (currentMouseOverRow >= 0)
                {
                    var selRow = this.dgvAirPlanes.Rows[currentMouseOverRow];
                    // An unmarked row's DefaultCellStyle.BackColor is Color.Empty, whose R, G and
                    // B are all zero. Broken rows are OrangeRed. So "Reset" is offered only on
                    // broken rows and "Mark as broken" only on the others.
                    if (selRow.DefaultCellStyle.BackColor.R == 0 && selRow.DefaultCellStyle.BackColor.G == 0 && selRow.DefaultCellStyle.BackColor.B == 0)
                    {
                        // Items 2 and 3 are "Reset" and "Mark as broken", following the AddRange
                        // order in InitializeComponent. Reordering the menu there changes which
                        // item these lines switch.
                        contextMenuStrip1.Items[2].Enabled = false;
                        contextMenuStrip1.Items[3].Enabled = true;
                    }
                    else
                    {
                        contextMenuStrip1.Items[2].Enabled = true;
                        contextMenuStrip1.Items[3].Enabled = false;
                    }
                    dgvAirPlanes.ContextMenuStrip = contextMenuStrip1;
                    contextMenuStrip1.Show(dgvAirPlanes, new Point(e.X, e.Y));
                }
            }
        }

        /// <summary>
        /// Single shared dialog. The field is set back to null on close and on cancel, so the next
        /// access builds a fresh form that reloads its data from the profile.
        /// </summary>
        public static AircraftDatabase Instance
        {
            get
            {
                if (instance == null)
                {
                    // Building a new form runs the constructor, which reloads the model database
                    // for the library stored in the profile.
                    instance = new AircraftDatabase();
                }
                // Runs on every access, not only on creation, so the helipad button follows the
                // current SimConnect state each time the dialog is fetched.
                if (MainDialog.Instance.SimConnectActive)
                {
                    instance.bVirtualHelipads.Enabled = true;
                }
                else
                {
                    instance.bVirtualHelipads.Enabled = false;
                }
                return instance;
            }
        }

        private void pictureBox_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// The hand cursor over the logo shows that it can be clicked; see pictureBoxModelDB_Click.
        /// </summary>
        private void pictureBox_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Asks before discarding unsaved grid changes. Answering No keeps the dialog open with its
        /// edits. After closing, the next Instance rebuilds the grid from the profile.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (this.changes)
            {
                if (MessageBox.Show("You have made unsaved changes to the list - do you really want to close the dialog?", "BellaRia", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                {
                    return;
                }
            }
            // Cleared before Close so that Instance never hands out a disposed form. FormClosing
            // clears it again for the window's own close box.
            instance = null;
            this.Close();
        }

        /// <summary>
        /// Also runs when the window's own close box is used, and that path does not ask about
        /// unsaved changes.
        /// </summary>
        private void ProfileForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            instance = null;
            // Gives focus back to the main window once this TopMost dialog goes away.
            Application.OpenForms["MainDialog"].Activate();
        }

        /// <summary>
        /// Double-clicking a code assigns it to every selected model row. It needs at least one
        /// selected model and a selected code row that has a value.
        /// </summary>
        private void dgvIcao_DoubleClicked(object sender, MouseEventArgs e)
        {
            if (dgvAirPlanes.SelectedRows != null && dgvAirPlanes.SelectedRows.Count > 0)
            {
                // Only a double click on the code column (index 0) assigns anything. A click on
                // the description column does nothing.
                if (dgvIcao.SelectedRows != null && dgvIcao.SelectedRows.Count > 0 && dgvIcao.HitTest(e.X, e.Y).ColumnIndex == 0 && dgvIcao.SelectedRows[0].Cells[0].Value != null)
                {
                    foreach (DataGridViewRow row in dgvAirPlanes.SelectedRows)
                    {
                        if (!changes)
                        {
                            changes = true;
                            buttonSubmit.Enabled = true;
                        }
                        // The code goes to column 4 (ICAO Type) or column 5 (ICAO Airline),
                        // depending on which code table is shown. It is written to every selected
                        // model row.
                        if (this.rbType.Checked)
                        {
                            row.Cells[4].Value = dgvIcao.SelectedRows[0].Cells[0].Value.ToString();
                        }
                        else
                        {
                            row.Cells[5].Value = dgvIcao.SelectedRows[0].Cells[0].Value.ToString();
                        }
                    }
                }
            }
        }

        // This function recursively goes through every dir and subdir to locate the aircraft.cfg files
        private void ScanDirsRecursive(DirectoryInfo startPath)
        {
            // Called from buttonScan_Click, which creates liveryData before the first call. Each
            // [fltsim] section found in the tree is appended to that list as one Livery.
            string[] directoryList = null;

            string fileName = startPath.FullName + Path.DirectorySeparatorChar + "aircraft.cfg";
            // aircraft.cfg wins when both files exist; sim.cfg is read only when aircraft.cfg is
            // missing.
            if (!File.Exists(fileName))
            {
                fileName = startPath.FullName + Path.DirectorySeparatorChar + "sim.cfg";
            }
            if (File.Exists(fileName))
            {
                // In a model folder the list holds only the folder itself, so the loop below runs
                // once and parses fileName.
                directoryList = new string[1];
                directoryList[0] = startPath.FullName;
            }
            else
            {
                // A folder that cannot be listed, for example for lack of access, ends this branch
                // of the scan without a message.
                try
                {
                    directoryList = Directory.GetDirectories(startPath.FullName);
                }
                catch
                {
                    return;
                }
            }

            // Inside the loop max is at least 1, because an empty list skips the loop, so the
            // percentage never divides by zero.
            int max = directoryList.Length;
            int cur = 0;
            this.progressBar1.Step = 1;

            foreach (string s in directoryList)
            {
                DirectoryInfo acPath = new DirectoryInfo(s);
                // The percentage is taken at the current level only. For example, the 3rd of 4
                // subfolders gives 100 * 3 / 4 = 75.
                this.progressBar1.Value = (100 * (++cur)) / max;

                // fileName names a file in startPath, not in s. So this branch runs only in a
                // model folder, where the list holds startPath itself; in any other folder every
                // subfolder recurses instead.
                if (File.Exists(fileName))
                {
                    // Reads with the system default encoding unless a byte-order mark says
                    // otherwise.
                    System.IO.StreamReader file = new System.IO.StreamReader(fileName, System.Text.Encoding.Default, true);

                    // file is read, split into lines for processing
                    string str;
                    List<string> list = new List<string>();
                    // The whole file is loaded first so that comments can be cut from the lines in
                    // place before any section is parsed.
                    while ((str = file.ReadLine()) != null)
                    {
                        list.Add(str);
                    }

                    Livery l;
                    // Cuts each line at its first "//", except lines whose trimmed text starts
                    // with a backslash. For example, texture=Blue // old becomes texture=Blue
                    // after trimming, and a line that starts with "//" becomes empty and is
                    // skipped below.
                    for (int k = 0; k < list.Count; k++)
                    {
                        string str2 = list[k];
                        if (!str2.Trim().StartsWith("\\"))
                        {
                            if (str2.Contains("//"))
                            {
                                list[k] = str2.Substring(0, str2.IndexOf("//"));
                            }
                        }
                    }
                    // Process lines like a C-compiler would take source code
                    l = null;
                    foreach (string str3 in list)
                    {
                        // Blank lines neither close a section nor feed the record.
                        if (str3.Trim().Length == 0) continue;

                        // if we are at EOF or at the beginning of a new section, add current record to list and prepare for new entry
                        if (l != null && str3.StartsWith("["))
                        {
                            if (l != null)
                            {
                                liveryData.Add(l);
                            }
                            l = null;
                        }

                        // if a fltsim section is detected, create a new record
                        if (str3.ToLower().StartsWith("[fltsim"))
                        {
                            // Each record keeps the folder it came from, and that folder's Name
                            // becomes the grid's Folder column.
                            l = new Livery(acPath);
                        }

                        // if there is an active fltsim record, feed the lines into it:
                        if (l != null)
                        {
                            // Lines starting with "//" are kept out of acdata. The key matches
                            // below use prefixes, so a longer key that starts with the same text
                            // also matches and overwrites the value when it comes later in the
                            // section.
                            if (!str3.StartsWith("//"))
                            {
                                // acdata receives every kept line of the section trimmed,
                                // including the [fltsim...] header line itself.
                                l.acdata.Add(str3.Trim());
                                if (str3.ToLower().Trim().StartsWith("title"))
                                {
                                    // The value is everything after the first '='. title keeps its
                                    // quotes; the other keys below have quotes stripped.
                                    l.title = str3.Substring(str3.IndexOf("=") + 1).Trim();
                                }
                                if (str3.ToLower().Trim().StartsWith("texture"))
                                {
                                    l.textureName = str3.Substring(str3.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                                if (str3.ToLower().Trim().StartsWith("panel"))
                                {
                                    l.panelName = str3.Substring(str3.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                                if (str3.ToLower().Trim().StartsWith("ui_thumbnailfile"))
                                {
                                    l.thumbnailName = str3.Substring(str3.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                                if (str3.ToLower().Trim().StartsWith("ui_variation"))
                                {
                                    l.uiVariation = str3.Substring(str3.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                                // For example, ui_type="Boeing 737" followed later by
                                // ui_typerole="Commercial Airliner" leaves uiType as Commercial
                                // Airliner, because both keys start with ui_type.
                                if (str3.ToLower().Trim().StartsWith("ui_type"))
                                {
                                    l.uiType = str3.Substring(str3.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                                if (str3.ToLower().Trim().StartsWith("atc_airline"))
                                {
                                    l.atcAirline = str3.Substring(str3.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                                // The parking types are kept as one string, such as GATE,RAMP, and
                                // end up in the hidden Parkings column.
                                if (str3.ToLower().Trim().StartsWith("atc_parking_types"))
                                {
                                    l.atcParkingTypes = str3.Substring(str3.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                            }
                        }
                    }
                    // The last [fltsim] section has no following "[" line, so it is added here at
                    // end of file.
                    if (l != null)
                    {
                        liveryData.Add(l);
                    }
                }
                else
                {
                    ScanDirsRecursive(acPath);
                }
            }
        }

        /// <summary>
        /// Scans only when the text box names an existing folder. Otherwise the button does nothing
        /// and shows no message.
        /// </summary>
        private void buttonScan_Click(object sender, EventArgs e)
        {
            if (Directory.Exists(this.textBoxSource.Text))
            {
                // The list is marked as changed before the scan, even when the scan adds no row.
                if (!changes)
                {
                    changes = true;
                    this.buttonSubmit.Enabled = true;
                }

                // The scan runs on the UI thread, so the form does not respond until it finishes.
                Cursor.Current = Cursors.WaitCursor;
                // Each scan starts from an empty list. Results are merged into the grid afterwards
                // and do not replace rows already shown.
                liveryData = new List<Livery>();

                // begin recursively parsing from SimObjects Dir
                ScanDirsRecursive(new DirectoryInfo(textBoxSource.Text));

                // Sorts with Livery's own comparison before merging, which sets the order in which
                // new rows are appended.
                liveryData.Sort();
                this.AddLiveriesToDataGrid();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Writes the grid to disk: the grid rows, not the profile's earlier list, define what is
        /// saved.
        /// </summary>
        private void buttonSubmit_Click(object sender, EventArgs e)
        {
            // The code tables are written first and only when edited, independently of the model
            // list.
            if (icaoDbChanged)
            {
                icaoDbChanged = false;
                this.profile.WriteIcaoDatabase();
            }
            //transfer data into profile and write database
            this.profile.ClearDatabase();

            // Rows are written in grid order, including duplicated and broken rows.
            foreach (DataGridViewRow row in dgvAirPlanes.Rows)
            {
                // Cells 0 to 6 are Folder, atc_airline, ui_variation, Model, ICAO Type, ICAO
                // Airline and Parkings. Empty cells are passed as "".
                string s1 = "", s2 = "", s3 = "", s4 = "", s5 = "", s6 = "", s7 = "";
                if (row.Cells[0].Value != null) s1 = row.Cells[0].Value.ToString();
                if (row.Cells[1].Value != null) s2 = row.Cells[1].Value.ToString();
                if (row.Cells[2].Value != null) s3 = row.Cells[2].Value.ToString();
                if (row.Cells[3].Value != null) s4 = row.Cells[3].Value.ToString();

                if (row.Cells[4].Value != null) s5 = row.Cells[4].Value.ToString();
                if (row.Cells[5].Value != null) s6 = row.Cells[5].Value.ToString();
                if (row.Cells[6].Value != null) s7 = row.Cells[6].Value.ToString();
                this.profile.AddModelToDataBase(s1, s2, s3, s4, s5, s6, s7);
            }
            // Changes made to the broken-model list through the context menu are only kept in
            // memory until this write.
            this.profile.WriteAircraftDatabase();
            MessageBox.Show("Changes have been saved!");
            this.changes = false;
            this.buttonSubmit.Enabled = false;
        }

        /// <summary>
        /// Lets the user pick the scan folder, starting at the current one when the text box is not
        /// empty.
        /// </summary>
        private void buttonExplorerOne_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbDialog = new FolderBrowserDialog();
            if (this.textBoxSource.Text != null && this.textBoxSource.Text.Length > 0)
            {
                fbDialog.SelectedPath = this.textBoxSource.Text;
            }
            if (fbDialog.ShowDialog() == DialogResult.OK)
            {
                this.textBoxSource.Text = fbDialog.SelectedPath;
                // The chosen folder is stored in the profile right away, not only on save.
                this.profile.SimObjectsDir = this.textBoxSource.Text;
            }
        }

        /// <summary>
        /// Add a list of found aircraft titles to aircrafts.cfg
        /// </summary>
        private void AddLiveriesToDataGrid()
        {
            // Merges by exact, case-sensitive title. A livery whose title equals an existing Model
            // cell only refreshes that row's parking types, upper-cased, and keeps its mappings.
            // Titles from a scan keep their quotes, so they match only Model cells that have the
            // same quotes.
            foreach (Livery l in liveryData)
            {
                DataGridViewRow found = null;
                foreach (DataGridViewRow row in dgvAirPlanes.Rows)
                {
                    // Reads column 3 of every existing row, so every row must have a non-null
                    // Model cell.
                    if (row.Cells[3].Value.Equals(l.title))
                    {
                        found = row;
                        row.Cells[6].Value = (l.atcParkingTypes != null ? l.atcParkingTypes.Trim().ToUpper() : "");
                        break;
                    }
                }
                if (found == null)
                {
                    // A new row starts with empty mappings, to be filled by Map or by
                    // double-clicking a code. Column 2 joins ui_variation and ui_type with '|',
                    // for example DLH|Airbus A320, and a missing value leaves that side empty.
                    DataGridViewRow row = new DataGridViewRow();
                    row.CreateCells(dgvAirPlanes);
                    row.Cells[0].Value = l.aircraftdir.Name;
                    row.Cells[1].Value = l.atcAirline;
                    row.Cells[2].Value = l.uiVariation + "|" + l.uiType;
                    row.Cells[3].Value = l.title;
                    row.Cells[4].Value = "";
                    row.Cells[5].Value = "";
                    // The new-row path keeps the parking types in the case read from the file,
                    // unlike the update path above.
                    row.Cells[6].Value = (l.atcParkingTypes != null ? l.atcParkingTypes.Trim() : "");
                    dgvAirPlanes.Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Handles every model-library radio button and is also called with a null sender to reload
        /// the current library. CheckedChanged fires for the button being unchecked as well, so one
        /// switch runs this twice. Each run empties the grid and adds the database's models again.
        /// </summary>
        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            string s = "start";
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                if (sender != null)
                {
                    if (sender == this.radioButtonMt6)
                    {
                        this.profile.AiModelsType = Definitions.MT6_MODELS;
                        this.dgvAirPlanes.Rows.Clear();
                    }

                    if (sender == this.radioButtonUt2)
                    {
                        this.profile.AiModelsType = Definitions.UT2_MODELS;
                        this.dgvAirPlanes.Rows.Clear();
                    }

                    if (sender == this.radioButtonUtl)
                    {
                        this.profile.AiModelsType = Definitions.UTLIVE_MODELS;
                        this.dgvAirPlanes.Rows.Clear();
                    }

                    if (sender == this.radioButtonWoai)
                    {
                        this.profile.AiModelsType = Definitions.WOAI_MODELS;
                        this.dgvAirPlanes.Rows.Clear();
                    }

                    if (sender == this.radioButtonBvai)
                    {
                        this.profile.AiModelsType = Definitions.BVAI_MODELS;
                        this.dgvAirPlanes.Rows.Clear();
                    }

                    if (sender == this.radioButtonFlai)
                    {
                        this.profile.AiModelsType = Definitions.FLAI_MODELS;
                        this.dgvAirPlanes.Rows.Clear();
                    }

                    if (sender == this.radioButtonAigaim)
                    {
                        this.profile.AiModelsType = Definitions.AIGAIM_MODELS;
                        this.dgvAirPlanes.Rows.Clear();
                    }

                    // Choosing Custom does not clear the grid here, unlike the other libraries.
                    if (sender == this.radioButtonCustom)
                    {
                        this.profile.AiModelsType = Definitions.CUSTOM_MODELS;
                    }
                }

                // s records the last step reached, so the error box can say where the reload
                // stopped.
                s = "Radio Buttons Set";
                // Reads the database for the current profile.AiModelsType. The main window's logo
                // is updated as well, since it shows the same library.
                this.profile.ReadAircraftDatabase();
                s = "Database read";
                MainDialog.Instance.SetModelDbImage();
                s = "Main Image Set";
                // Each model becomes one row. Columns 4 and 5 are first set to "" and then filled
                // from the model's mappings, so a model with no type mappings keeps an empty ICAO
                // Type.
                foreach (AiModel xx in this.profile.aiDB.models)
                {
                    DataGridViewRow row = new DataGridViewRow();
                    row.CreateCells(this.dgvAirPlanes);
                    row.Cells[0].Value = xx.folderName;
                    row.Cells[1].Value = xx.atcAirline;
                    row.Cells[2].Value = xx.uiVariation;
                    row.Cells[3].Value = xx.modelName;
                    row.Cells[4].Value = "";
                    row.Cells[5].Value = "";
                    row.Cells[6].Value = (xx.atcParkingTypes != null ? xx.atcParkingTypes.Trim() : "");
                    // Broken models are recognised by their model name (column 3) and are shown in
                    // OrangeRed.
                    if (this.profile.aiDB.brokenModels.Contains(xx.modelName))
                    {
                        row.DefaultCellStyle.BackColor = Color.OrangeRed;
                    }
                    string acc2 = "";
                    foreach (string acc in xx.typeMappings)
                    {
                        // Type mappings are joined with ';'. For example, {"A320","A321"} gives
                        // "A320;A321;", and the trailing ';' is cut next.
                        acc2 = acc2 + acc + ";";
                    }
                    if (acc2.Length > 0) row.Cells[4].Value = acc2.Substring(0, acc2.Length - 1);
                    row.Cells[5].Value = xx.airlineMapping;
                    this.dgvAirPlanes.Rows.Add(row);
                }
                s = "List filled";
                SetModelDbImage();
                s = "Local Image Set";
                if (profile.aiDB.brokenModels == null || profile.aiDB.brokenModels.Count == 0)
                {
                    this.bResetBroken.Enabled = false;
                }
                else
                {
                    this.bResetBroken.Enabled = true;
                }
                Cursor.Current = Cursors.Default;
            }
            catch
            {
                MessageBox.Show("Error after " + s);
            }
        }

        /// <summary>
        /// Empties only the grid. The profile and the file change when Save is pressed, which would
        /// then write an empty list.
        /// </summary>
        private void buttonClear_Click(object sender, EventArgs e)
        {
            this.dgvAirPlanes.Rows.Clear();
        }

        private void buttonDefault_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Do you really want to revert to the default list?", "BellaRia", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                // The aircraft file in the documents folder is deleted, so the null-sender reload
                // copies the bundled default for the current library again.
                File.Delete(Path.Combine(this.profile.documentsPath, this.profile.aircraftFile));
                // The grid is cleared here because the null-sender reload adds rows without
                // clearing them first.
                this.dgvAirPlanes.Rows.Clear();
                this.radioButton_CheckedChanged(null, null);
            }
        }

        /// <summary>
        /// Shows the logo for profile.AiModelsType. A value that matches none of the constants
        /// leaves the current image in place.
        /// </summary>
        public void SetModelDbImage()
        {
            if (this.profile.AiModelsType == Definitions.MT6_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.mytraffic6;
            if (this.profile.AiModelsType == Definitions.UT2_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.ultimatetraffic2;
            if (this.profile.AiModelsType == Definitions.UTLIVE_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.ultimatetrafficlive;
            if (this.profile.AiModelsType == Definitions.WOAI_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.woai;
            if (this.profile.AiModelsType == Definitions.BVAI_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.bvai;
            if (this.profile.AiModelsType == Definitions.FLAI_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.flai;
            if (this.profile.AiModelsType == Definitions.AIGAIM_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.aigaim;
            if (this.profile.AiModelsType == Definitions.CUSTOM_MODELS) this.pictureBoxModelDB.Image = Properties.Resources.custom;
        }

        /// <summary>
        /// Opens the web page of the current library with the system's default handler. Custom has
        /// no page, so clicking its logo does nothing.
        /// </summary>
        private void pictureBoxModelDB_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.profile.AiModelsType == Definitions.MT6_MODELS)
                {
                    System.Diagnostics.Process.Start("http://secure.simmarket.com/mytraffic-6-fsxfsxsep3d.phtml");
                }
                if (this.profile.AiModelsType == Definitions.UT2_MODELS)
                {
                    System.Diagnostics.Process.Start("http://www.flight1.com/products.asp?product=ut2");
                }
                if (this.profile.AiModelsType == Definitions.UTLIVE_MODELS)
                {
                    System.Diagnostics.Process.Start("http://www.flight1.com/products.asp?product=utlive");
                }
                if (this.profile.AiModelsType == Definitions.WOAI_MODELS)
                {
                    System.Diagnostics.Process.Start("http://www.world-of-ai.com/");
                }
                if (this.profile.AiModelsType == Definitions.BVAI_MODELS)
                {
                    System.Diagnostics.Process.Start("http://bvai.bvartcc.com/");
                }
                if (this.profile.AiModelsType == Definitions.FLAI_MODELS)
                {
                    System.Diagnostics.Process.Start("http://flai.bvartcc.com/");
                }
                if (this.profile.AiModelsType == Definitions.AIGAIM_MODELS)
                {
                    System.Diagnostics.Process.Start("https://www.alpha-india.net/");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills only empty ICAO Type and ICAO Airline cells, so mappings already set by hand are
        /// kept. Empty cells are read as empty strings.
        /// </summary>
        private void buttonMapClick(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            foreach (DataGridViewRow row in dgvAirPlanes.Rows)
            {
                // Convert.ToString turns a null cell into "", so unset and empty cells both count
                // as unmapped. Folder and ui_variation drive the type match, and atc_airline,
                // ui_variation and title drive the airline match.
                if (Convert.ToString(row.Cells[4].Value).Length == 0)
                {
                    row.Cells[4].Value = GetAcIcaoFromDatabase(Convert.ToString(row.Cells[0].Value), Convert.ToString(row.Cells[2].Value), Convert.ToString(row.Cells[3].Value));
                }
                if (Convert.ToString(row.Cells[5].Value).Length == 0)
                {
                    row.Cells[5].Value = GetAirlineIcaoFromDatabase(Convert.ToString(row.Cells[0].Value), Convert.ToString(row.Cells[1].Value), Convert.ToString(row.Cells[2].Value), Convert.ToString(row.Cells[3].Value));
                }
            }
            // Save is enabled even when no cell was filled.
            changes = true;
            buttonSubmit.Enabled = true;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Picks the aircraft code whose ICAO best matches the folder name, plus how well its
        /// description matches ui_variation. Only a score above zero counts. On a tie the earlier
        /// code in the table wins. With no match the result is "".
        /// </summary>
        public String GetAcIcaoFromDatabase(string folderName, string uiVariation, string title)
        {
            AiScore max = null;
            foreach (AircraftCode acItem in profile.icaoDB.AircraftCodes)
            {
                AiScore curr = new AiScore();
                curr.modelName = acItem.ICAO;
                //First check the ICAO-code against the folder name, this counts double
                if (acItem.ICAO != null && acItem.ICAO.Length > 0)
                {
                    // The folder match is doubled, and it is doubled after being added to a score
                    // that is still zero. The description score is added after the doubling and
                    // stays single.
                    curr.score += GetScoreForAircraftString(folderName, acItem.ICAO);
                    curr.score *= 2;
                }

                //secondly check the Description:
                if (acItem.Description != null && acItem.Description.Length > 0)
                {
                    curr.score += GetScoreForAircraftString(uiVariation, acItem.Description);
                }
                if (curr.score > 0)
                {
                    if (max == null || curr.score > max.score)
                    {
                        max = curr;
                    }
                }
            }
            if (max != null)
            {
                return max.modelName;
            }
            return "";
        }

        /// <summary>
        /// Picks the airline with the highest score from the ui_variation, or the title, plus the
        /// atc_airline. Ties keep the earlier entry. Returns "" when nothing scores above zero.
        /// </summary>
        public String GetAirlineIcaoFromDatabase(string folderName, string atcAirline, string uiVariation, string title)
        {
            AiScore max = null;
            foreach (AirlineCode alItem in profile.icaoDB.AirlineCodes)
            {
                AiScore curr = new AiScore();
                curr.airline = alItem.ICAO;
                curr.descript = alItem.Name;
                if (alItem.Name != null && alItem.Name.Length > 0)
                {
                    // Only the part of column 2 before '|' is used, which is ui_variation without
                    // the ui_type that a scan appends.
                    string[] sVariation = uiVariation.Split('|');
                    // Variations of 3 characters or fewer are ignored.
                    if (sVariation[0] != null && sVariation[0].Length > 3)
                    {
                        curr.score += GetScoreForAirlineString(sVariation[0], alItem.Name);
                    }
                    // The title is tried only when the variation gave no score.
                    if (curr.score == 0)
                    {
                        // Any comparison of two non-empty strings scores at least 100 (see
                        // GetScoreForAirlineString). So in practice this runs only when the
                        // variation was skipped for having 3 characters or fewer.
                        curr.score += GetScoreForAirlineString(title, alItem.Name);
                    }
                    // An empty atc_airline adds nothing, and an entry with no callsign is judged
                    // on its name alone.
                    if (atcAirline.Length > 0 && alItem.Callsign != null && alItem.Callsign.Length > 0)
                    {
                        // atc_airline is compared with the callsign first and with the airline
                        // name only if the callsign scores zero.
                        double sAtc = GetScoreForAirlineString(atcAirline, alItem.Callsign);
                        if (sAtc == 0) sAtc = GetScoreForAirlineString(atcAirline, alItem.Name);
                        curr.score += sAtc;
                    }
                }
                // Since non-empty comparisons score at least 100, most entries pass this test. The
                // highest total wins, and on equal totals the earlier entry in the table wins.
                if (curr.score > 0)
                {
                    if (max == null || curr.score > max.score)
                    {
                        max = curr;
                    }
                }
            }
            if (max != null)
            {
                return max.airline;
            }
            return "";
        }

        /// <summary>
        /// Rebuilds the code list for the selected table, keeping only entries whose text contains
        /// the filter, ignoring case. An empty filter keeps all entries. The "n/a" row is always
        /// added once, and table entries coded "n/a" are skipped so it does not appear twice.
        /// </summary>
        private void rbICAO_CheckedChanged(object sender, EventArgs e)
        {
            // Both rbType and rbAirline raise this handler, so one switch can rebuild the list
            // twice. Each run clears the grid first, so no row is added twice.
            dgvIcao.Rows.Clear();
            DataGridViewRow row = new DataGridViewRow();
            row.CreateCells(dgvIcao);
            row.Cells[0].Value = "n/a";
            row.Cells[1].Value = "Unknown";
            dgvIcao.Rows.Add(row);
            Cursor.Current = Cursors.WaitCursor;
            if (rbType.Checked)
            {
                foreach (AircraftCode acItem in profile.icaoDB.AircraftCodes)
                {
                    if (acItem.ICAO != null && acItem.ICAO.Length > 0 && !acItem.ICAO.Equals("n/a"))
                    {
                        // Aircraft codes are filtered on their Description and airlines on their
                        // Name, never on the code itself. For example, the filter "boe" keeps any
                        // description that contains Boeing.
                        if ((tbfilter.Text != null && tbfilter.Text.Length > 0 && acItem.Description.ToLower().Contains(tbfilter.Text.ToLower())) || (tbfilter.Text != null && tbfilter.Text.Length == 0))
                        {
                            row = new DataGridViewRow();
                            row.CreateCells(dgvIcao);
                            row.Cells[0].Value = acItem.ICAO;
                            row.Cells[1].Value = acItem.Description;
                            dgvIcao.Rows.Add(row);
                        }
                    }
                }
            }
            else
            {
                foreach (AirlineCode alItem in profile.icaoDB.AirlineCodes)
                {
                    if (alItem.ICAO != null && alItem.ICAO.Length > 0 && !alItem.ICAO.Equals("n/a"))
                    {
                        if ((tbfilter.Text != null && tbfilter.Text.Length > 0 && alItem.Name.ToLower().Contains(tbfilter.Text.ToLower())) || (tbfilter.Text != null && tbfilter.Text.Length == 0))
                        {
                            row = new DataGridViewRow();
                            row.CreateCells(dgvIcao);
                            row.Cells[0].Value = alItem.ICAO;
                            row.Cells[1].Value = alItem.Name;
                            dgvIcao.Rows.Add(row);
                        }
                    }
                }
            }
            // The sort is on the text column, so the "n/a" row ends up wherever "Unknown" falls
            // alphabetically.
            dgvIcao.Sort(dgvIcao.Columns[1], ListSortDirection.Ascending);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Scores how well the characters of toSearch appear, in order, inside source, ignoring
        /// spaces, hyphens and case. Each character found after the previous one adds 1, and a
        /// directly adjacent one adds 1 more. The count starts at -1, so null input gives -1. For
        /// example, "A320" against "A320" gives -1 + 1 + 1 + 2 + 2 + 2 = 5.
        /// </summary>
        private int GetScoreForAircraftString(string source, string toSearch)
        {
            int sc = -1;
            if (source != null && toSearch != null)
            {
                string src = source.Replace(" ", "").Replace("-", "").ToUpper();
                string search = toSearch.Replace(" ", "").Replace("-", "").ToUpper();
                int minIndex = 0;
                for (int i = 0; i < search.Length; i++)
                {
                    int place = src.IndexOf(search[i], minIndex);
                    // A character found at or before the previous position is skipped, except
                    // while still at the start.
                    if (place >= 0 && (place > minIndex || minIndex == 0))
                    {
                        // A match at index 0 leaves minIndex at 0, so the next character passes
                        // without the position test and earns no adjacency bonus. That is why the
                        // A320 example has no bonus for its A-3 pair.
                        if (Math.Abs(place - minIndex) == 1 && minIndex > 0)
                        {
                            sc++;
                        }
                        minIndex = place;
                        sc++;
                    }
                }
            }
            return sc;
        }

        /// <summary>
        /// Scores an airline name or callsign against source. An exact match after normalising
        /// returns 10000. Otherwise the score is (characters found in order / length) + 100 per
        /// adjacent pair + 100 / largest gap. For example, "ABXC" against "ABC" gives 3/3 + 0 +
        /// 100/2 = 51. Null or empty input gives 0.
        /// </summary>
        private double GetScoreForAirlineString(string source, string toSearch)
        {
            double sc = 0;
            double streak = 0;
            //setting the max-distance to 1 would cause full points if no distance is found from one to the next character
            double maxdist = 1;//This is the biggest distance between found characters - the smaller, the better
            if (source != null && toSearch != null && source.Length > 0 && toSearch.Length > 0)
            {
                string src = source.Replace(" ", "").Replace("-", "").ToUpper();
                string search = toSearch.Replace(" ", "").Replace("-", "").ToUpper();
                // Accented letters are folded after upper-casing, so only the lower-case forms
                // listed here are replaced.
                src = src.Replace("é", "e").Replace("ø", "o");
                search = search.Replace("é", "e").Replace("ø", "o");
                // For example, Air-France and AIR FRANCE both normalise to AIRFRANCE and return
                // 10000, which beats any partial score with fewer than about 99 adjacent pairs.
                if (src.Equals(search)) return 10000;// exact match
                int minIndex = 0;
                for (int i = 0; i < search.Length; i++)
                {
                    int place = src.IndexOf(search[i], minIndex);
                    if (place >= 0 && (place > minIndex || minIndex == 0))
                    {
                        // The first match has no previous position, so it adds no gap or streak.
                        if (minIndex > 0)
                        {
                            int distance = Math.Abs(place - minIndex);
                            if (distance > maxdist) maxdist = distance;
                            if (distance == 1)
                            {
                                streak++;
                            }
                        }
                        minIndex = place;
                        sc++;
                    }
                }
                // The found fraction is at most 1, so the streak and gap terms decide most
                // rankings. When no character is found, the result is 0 + 0 + 100/1 = 100, because
                // maxdist starts at 1.
                sc = sc / search.Length;
                sc += streak * 100;
                sc += 100 / maxdist;
            }
            return sc;
        }

        /// <summary>
        /// Rebuilds the code list with the current filter text. The filter is applied only here and
        /// when the code table is switched, not while typing.
        /// </summary>
        private void buttonFilter_Click(object sender, EventArgs e)
        {
            this.rbICAO_CheckedChanged(null, null);
        }

        /// <summary>
        /// Chooses the action by the clicked item's Text, so these strings must match the menu
        /// texts set in InitializeComponent.
        /// </summary>
        private void contextMenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // -1 means the right click was not on a row. See DgvAirPlanes_MouseDown.
            if (currentMouseOverRow < 0) return;
            if (e.ClickedItem.Text.Equals("Duplicate"))
            {
                DataGridViewRow source = this.dgvAirPlanes.Rows[this.currentMouseOverRow];
                // The copy takes columns 0 to 5 and is inserted right below the source row.
                DataGridViewRow dup = new DataGridViewRow();
                dup.CreateCells(dgvAirPlanes);
                dup.Cells[0].Value = source.Cells[0].Value;
                dup.Cells[1].Value = source.Cells[1].Value;
                dup.Cells[2].Value = source.Cells[2].Value;
                dup.Cells[3].Value = source.Cells[3].Value;
                dup.Cells[4].Value = source.Cells[4].Value;
                dup.Cells[5].Value = source.Cells[5].Value;
                // Inserting below the source row keeps currentMouseOverRow pointing at the source.
                this.dgvAirPlanes.Rows.Insert(currentMouseOverRow + 1, dup);
            }
            if (e.ClickedItem.Text.Equals("Delete"))
            {
                this.dgvAirPlanes.Rows.RemoveAt(currentMouseOverRow);
            }
            if (e.ClickedItem.Text.Equals("Reset"))
            {
                DataGridViewRow source = this.dgvAirPlanes.Rows[this.currentMouseOverRow];
                if (source.Cells[3].Value != null)
                {
                    string modName = source.Cells[3].Value.ToString();
                    // Broken state is kept in the profile's list by model name. The list changes
                    // at once, but the file is written only on save.
                    if (profile.aiDB.brokenModels.Contains(modName))
                    {
                        // The list is keyed by model name, so every row with this name shares the
                        // state, but only this row is recoloured.
                        this.profile.aiDB.brokenModels.Remove(modName);
                        source.DefaultCellStyle.BackColor = Color.White;
                        if (profile.aiDB.brokenModels.Count == 0) this.bResetBroken.Enabled = false;
                    }
                }
            }
            if (e.ClickedItem.Text.Equals("Mark as broken"))
            {
                DataGridViewRow source = this.dgvAirPlanes.Rows[this.currentMouseOverRow];
                if (source.Cells[3].Value != null)
                {
                    string modName = source.Cells[3].Value.ToString();
                    if (!profile.aiDB.brokenModels.Contains(modName))
                    {
                        // The Contains test keeps each name in the list only once.
                        this.profile.aiDB.brokenModels.Add(modName);
                        source.DefaultCellStyle.BackColor = Color.OrangeRed;
                        this.bResetBroken.Enabled = true;
                    }
                }
            }
            // Any menu action marks the list as changed, even when it altered nothing.
            changes = true;
            buttonSubmit.Enabled = true;
            dgvAirPlanes.Refresh();
        }

        /// <summary>
        /// Opens the networked-setup dialog modally with this form as owner, so this dialog waits
        /// until it is closed.
        /// </summary>
        private void bSimAiNetworked_Click(object sender, EventArgs e)
        {
            SimAiNetworked networkedDialog = new SimAiNetworked();
            networkedDialog.StartPosition = FormStartPosition.CenterParent;
            networkedDialog.ShowDialog(this);
        }

        /// <summary>
        /// Keeps the first row of each model name (column 3) and removes the later rows with that
        /// name. Rows are removed from the highest index down so the indices still to be removed
        /// stay valid.
        /// </summary>
        private void bRemoveDuplicate_Click(object sender, EventArgs e)
        {
            List<int> examinedRows = new List<int>();
            List<int> sortedOutRows = new List<int>();
            // examinedRows holds the indices 0 to i, so each row is compared only with the rows
            // after it. For example, Model cells A, B, A, A give sortedOutRows {2, 3}, and
            // removing 3 and then 2 leaves A, B.
            for (int i = 0; i < dgvAirPlanes.RowCount; i++)
            {
                examinedRows.Add(i);
                DataGridViewRow curr = dgvAirPlanes.Rows[i];
                for (int k = 0; k < dgvAirPlanes.RowCount; k++)
                {
                    if (examinedRows.Contains(k) == false)
                    {
                        DataGridViewRow next = dgvAirPlanes.Rows[k];
                        if (next.Cells[3].Value.Equals(curr.Cells[3].Value) && !sortedOutRows.Contains(k)) sortedOutRows.Add(k);
                    }
                }
            }
            // Indices are collected per outer row and can arrive out of order. For example, A, B,
            // B, A adds 3 for row 0 and then 2 for row 1, which sorts to {2, 3}.
            sortedOutRows.Sort();
            for (int i = sortedOutRows.Count - 1; i >= 0; i--)
                dgvAirPlanes.Rows.RemoveAt(sortedOutRows[i]);
            this.dgvAirPlanes.Refresh();
        }

        /// <summary>
        /// Written to the profile at each click, independently of Save.
        /// </summary>
        private void cbShortNames_Click(object sender, EventArgs e)
        {
            this.profile.UseLongAirlineNames = this.cbLongNames.Checked;
        }

        /// <summary>
        /// Written to the profile at each click, like the airline-name setting above.
        /// </summary>
        private void cbFlightInfo_Click(object sender, EventArgs e)
        {
            this.profile.AddFlightInfo = this.cbFlightInfo.Checked;
        }

        /// <summary>
        /// Adds or updates the code-table entry for the edited row once both the code and the text
        /// are non-empty. Entries are matched on the exact, case-sensitive ICAO code, and an
        /// unknown code is appended as a new entry.
        /// </summary>
        private void dgvIcao_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Save is enabled on any edit, even for a row still missing its code or text.
            this.buttonSubmit.Enabled = true;
            this.icaoDbChanged = true;
            DataGridViewRow row = dgvIcao.Rows[e.RowIndex];
            if (row.Cells[0].Value != null && row.Cells[0].Value.ToString().Length > 0 && row.Cells[1].Value != null && row.Cells[1].Value.ToString().Length > 0)
            {
                if (rbType.Checked)
                {
                    bool changed = false;
                    foreach (AircraftCode ac in this.profile.icaoDB.AircraftCodes)
                    {
                        // The edited code is looked up in the whole profile table, even when the
                        // grid shows only filtered rows.
                        if (ac.ICAO != null && ac.ICAO.Length > 0 && ac.ICAO.Equals(row.Cells[0].Value.ToString()))
                        {
                            ac.Description = row.Cells[1].Value.ToString();
                            changed = true;
                            break;
                        }
                    }
                    if (!changed)
                    {
                        // A new code is added to the table in memory and reaches disk with the
                        // other tables on Save.
                        AircraftCode ct = new AircraftCode();
                        ct.ICAO = row.Cells[0].Value.ToString();
                        ct.Description = row.Cells[1].Value.ToString();
                        this.profile.icaoDB.AircraftCodes.Add(ct);
                    }
                }
                else
                {
                    bool changed = false;
                    foreach (AirlineCode al in this.profile.icaoDB.AirlineCodes)
                    {
                        if (al.ICAO != null && al.ICAO.Length > 0 && al.ICAO.Equals(row.Cells[0].Value.ToString()))
                        {
                            al.Name = row.Cells[1].Value.ToString();
                            changed = true;
                            break;
                        }
                    }
                    if (!changed)
                    {
                        AirlineCode ct = new AirlineCode();
                        ct.ICAO = row.Cells[0].Value.ToString();
                        ct.Name = row.Cells[1].Value.ToString();
                        this.profile.icaoDB.AirlineCodes.Add(ct);
                    }
                }
            }
        }

        private void dgvIcao_UserAddedRow(object sender, DataGridViewRowEventArgs e)
        {
        }

        /// <summary>
        /// Collapses the add panel back to its one-line header.
        /// </summary>
        private void bCloseAddPanel_Click(object sender, EventArgs e)
        {
            this.gbAddModels.Visible = false;
            this.gbOpenAddPanel.Visible = true;
        }

        private void bOpenAddPanel_Click(object sender, EventArgs e)
        {
            this.gbAddModels.Visible = true;
            this.gbOpenAddPanel.Visible = false;
        }

        private void bResetBroken_Click(object sender, EventArgs e)
        {
            // The list is cleared in the profile and written, since the reload reads the file
            // again, and the grid is emptied and reloaded so that the OrangeRed marks disappear.
            this.profile.aiDB.brokenModels.Clear();
            // The reload then rebuilds the grid from the database, which replaces any grid rows
            // not yet saved.
            this.profile.WriteAircraftDatabase();
            // The grid is cleared here because the null-sender reload does not clear it.
            this.dgvAirPlanes.Rows.Clear();
            this.radioButton_CheckedChanged(null, null);
            this.changes = true;
            this.buttonSubmit.Enabled = true;
            this.bResetBroken.Enabled = false;
        }

        /// <summary>
        /// Opens the transponder dialog modally with this form as owner.
        /// </summary>
        private void bTransponderDb_Click(object sender, EventArgs e)
        {
            TransponderDatabase tpDb = new TransponderDatabase();
            tpDb.StartPosition = FormStartPosition.CenterParent;
            tpDb.ShowDialog(this);
        }

        /// <summary>
        /// Opens the GA, helicopter and military dialog modally with this form as owner.
        /// </summary>
        private void bHelMil_Click(object sender, EventArgs e)
        {
            HeliMilitaryManager hemil = new HeliMilitaryManager();
            hemil.StartPosition = FormStartPosition.CenterParent;
            hemil.ShowDialog(this);
        }

        /// <summary>
        /// Opens the virtual helipad dialog modally. Instance enables its button only while the
        /// main window reports an active sim connection.
        /// </summary>
        private void bVirtualHelipads_Click(object sender, EventArgs e)
        {
            ManageVirtualPads mvp = new ManageVirtualPads();
            mvp.StartPosition = FormStartPosition.CenterParent;
            mvp.ShowDialog(this);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // components owns the context menu, while the controls themselves are disposed by
                // the base Form through its Controls collection.
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AircraftDatabase));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.textBoxSource = new System.Windows.Forms.TextBox();
            this.buttonExplorerOne = new System.Windows.Forms.Button();
            this.buttonSubmit = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonScan = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.dgvAirPlanes = new System.Windows.Forms.DataGridView();
            this.folderName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.atcAirline = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.uiVariation = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.model = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TypeMapping = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ICAOAirline = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Parkings = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radioButtonAigaim = new System.Windows.Forms.RadioButton();
            this.radioButtonFlai = new System.Windows.Forms.RadioButton();
            this.radioButtonBvai = new System.Windows.Forms.RadioButton();
            this.radioButtonUtl = new System.Windows.Forms.RadioButton();
            this.pictureBoxModelDB = new System.Windows.Forms.PictureBox();
            this.radioButtonCustom = new System.Windows.Forms.RadioButton();
            this.radioButtonWoai = new System.Windows.Forms.RadioButton();
            this.radioButtonUt2 = new System.Windows.Forms.RadioButton();
            this.radioButtonMt6 = new System.Windows.Forms.RadioButton();
            this.cbFlightInfo = new System.Windows.Forms.CheckBox();
            this.cbLongNames = new System.Windows.Forms.CheckBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.rbAirline = new System.Windows.Forms.RadioButton();
            this.rbType = new System.Windows.Forms.RadioButton();
            this.dgvIcao = new System.Windows.Forms.DataGridView();
            this.ICAO = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Description = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tbfilter = new System.Windows.Forms.TextBox();
            this.buttonFilter = new System.Windows.Forms.Button();
            this.gbAddModels = new System.Windows.Forms.GroupBox();
            this.buttonClear = new System.Windows.Forms.Button();
            this.bCloseAddPanel = new System.Windows.Forms.Button();
            this.bRemoveDuplicate = new System.Windows.Forms.Button();
            this.buttonMap = new System.Windows.Forms.Button();
            this.buttonDefault = new System.Windows.Forms.Button();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.duplicateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.markAsBrokenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bSimAiNetworked = new System.Windows.Forms.Button();
            this.gbOpenAddPanel = new System.Windows.Forms.GroupBox();
            this.bOpenAddPanel = new System.Windows.Forms.Button();
            this.bResetBroken = new System.Windows.Forms.Button();
            this.bTransponderDb = new System.Windows.Forms.Button();
            this.bHelMil = new System.Windows.Forms.Button();
            this.bVirtualHelipads = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAirPlanes)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxModelDB)).BeginInit();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvIcao)).BeginInit();
            this.gbAddModels.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.gbOpenAddPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.textBoxSource);
            this.groupBox1.Controls.Add(this.buttonExplorerOne);
            this.groupBox1.Location = new System.Drawing.Point(50, 19);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(439, 75);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Choose directory with aircraft models";
            // 
            // textBoxSource
            // 
            this.textBoxSource.Location = new System.Drawing.Point(133, 31);
            this.textBoxSource.Name = "textBoxSource";
            this.textBoxSource.ReadOnly = true;
            this.textBoxSource.Size = new System.Drawing.Size(295, 20);
            this.textBoxSource.TabIndex = 1;
            // 
            // buttonExplorerOne
            // 
            this.buttonExplorerOne.Location = new System.Drawing.Point(15, 28);
            this.buttonExplorerOne.Name = "buttonExplorerOne";
            this.buttonExplorerOne.Size = new System.Drawing.Size(108, 28);
            this.buttonExplorerOne.TabIndex = 0;
            this.buttonExplorerOne.Text = "Open Explorer";
            this.buttonExplorerOne.UseVisualStyleBackColor = true;
            this.buttonExplorerOne.Click += new System.EventHandler(this.buttonExplorerOne_Click);
            // 
            // buttonSubmit
            // 
            this.buttonSubmit.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonSubmit.Location = new System.Drawing.Point(910, 375);
            this.buttonSubmit.Name = "buttonSubmit";
            this.buttonSubmit.Size = new System.Drawing.Size(142, 62);
            this.buttonSubmit.TabIndex = 3;
            this.buttonSubmit.Text = "Save changes";
            this.buttonSubmit.UseVisualStyleBackColor = true;
            this.buttonSubmit.Click += new System.EventHandler(this.buttonSubmit_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(910, 463);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(145, 31);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Close";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.progressBar1);
            this.groupBox3.Controls.Add(this.buttonScan);
            this.groupBox3.Location = new System.Drawing.Point(51, 100);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(438, 69);
            this.groupBox3.TabIndex = 5;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Add new models to list";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(137, 26);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(291, 28);
            this.progressBar1.TabIndex = 1;
            // 
            // buttonScan
            // 
            this.buttonScan.Location = new System.Drawing.Point(16, 26);
            this.buttonScan.Name = "buttonScan";
            this.buttonScan.Size = new System.Drawing.Size(96, 29);
            this.buttonScan.TabIndex = 0;
            this.buttonScan.Text = "Scan folder";
            this.buttonScan.UseVisualStyleBackColor = true;
            this.buttonScan.Click += new System.EventHandler(this.buttonScan_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.dgvAirPlanes);
            this.groupBox4.Location = new System.Drawing.Point(166, 17);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(608, 290);
            this.groupBox4.TabIndex = 6;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Aircraft models";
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
            this.TypeMapping,
            this.ICAOAirline,
            this.Parkings});
            this.dgvAirPlanes.Location = new System.Drawing.Point(8, 21);
            this.dgvAirPlanes.Name = "dgvAirPlanes";
            this.dgvAirPlanes.RowHeadersVisible = false;
            this.dgvAirPlanes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvAirPlanes.Size = new System.Drawing.Size(594, 259);
            this.dgvAirPlanes.TabIndex = 0;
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
            this.TypeMapping.HeaderText = "ICAO Type";
            this.TypeMapping.Name = "TypeMapping";
            this.TypeMapping.Width = 80;
            // 
            // ICAOAirline
            // 
            this.ICAOAirline.HeaderText = "ICAO Airline";
            this.ICAOAirline.Name = "ICAOAirline";
            this.ICAOAirline.Width = 80;
            // 
            // Parkings
            // 
            this.Parkings.HeaderText = "Parkings";
            this.Parkings.Name = "Parkings";
            this.Parkings.ReadOnly = true;
            this.Parkings.Visible = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.radioButtonAigaim);
            this.groupBox2.Controls.Add(this.radioButtonFlai);
            this.groupBox2.Controls.Add(this.radioButtonBvai);
            this.groupBox2.Controls.Add(this.radioButtonUtl);
            this.groupBox2.Controls.Add(this.pictureBoxModelDB);
            this.groupBox2.Controls.Add(this.radioButtonCustom);
            this.groupBox2.Controls.Add(this.radioButtonWoai);
            this.groupBox2.Controls.Add(this.radioButtonUt2);
            this.groupBox2.Controls.Add(this.radioButtonMt6);
            this.groupBox2.Location = new System.Drawing.Point(11, 17);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(149, 290);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Model database";
            // 
            // radioButtonAigaim
            // 
            this.radioButtonAigaim.AutoSize = true;
            this.radioButtonAigaim.Location = new System.Drawing.Point(11, 159);
            this.radioButtonAigaim.Name = "radioButtonAigaim";
            this.radioButtonAigaim.Size = new System.Drawing.Size(86, 17);
            this.radioButtonAigaim.TabIndex = 51;
            this.radioButtonAigaim.TabStop = true;
            this.radioButtonAigaim.Text = "AIG AIM OCI";
            this.radioButtonAigaim.UseVisualStyleBackColor = true;
            this.radioButtonAigaim.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonFlai
            // 
            this.radioButtonFlai.AutoSize = true;
            this.radioButtonFlai.Location = new System.Drawing.Point(11, 135);
            this.radioButtonFlai.Name = "radioButtonFlai";
            this.radioButtonFlai.Size = new System.Drawing.Size(47, 17);
            this.radioButtonFlai.TabIndex = 49;
            this.radioButtonFlai.TabStop = true;
            this.radioButtonFlai.Text = "FLAI";
            this.radioButtonFlai.UseVisualStyleBackColor = true;
            this.radioButtonFlai.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonBvai
            // 
            this.radioButtonBvai.AutoSize = true;
            this.radioButtonBvai.Location = new System.Drawing.Point(11, 112);
            this.radioButtonBvai.Name = "radioButtonBvai";
            this.radioButtonBvai.Size = new System.Drawing.Size(49, 17);
            this.radioButtonBvai.TabIndex = 48;
            this.radioButtonBvai.TabStop = true;
            this.radioButtonBvai.Text = "BVAI";
            this.radioButtonBvai.UseVisualStyleBackColor = true;
            this.radioButtonBvai.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonUtl
            // 
            this.radioButtonUtl.AutoSize = true;
            this.radioButtonUtl.Location = new System.Drawing.Point(11, 66);
            this.radioButtonUtl.Name = "radioButtonUtl";
            this.radioButtonUtl.Size = new System.Drawing.Size(119, 17);
            this.radioButtonUtl.TabIndex = 47;
            this.radioButtonUtl.TabStop = true;
            this.radioButtonUtl.Text = "Ultimate Traffic Live";
            this.radioButtonUtl.UseVisualStyleBackColor = true;
            this.radioButtonUtl.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // pictureBoxModelDB
            // 
            this.pictureBoxModelDB.Image = global::BellaRia.Properties.Resources.woai;
            this.pictureBoxModelDB.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBoxModelDB.Location = new System.Drawing.Point(6, 236);
            this.pictureBoxModelDB.Name = "pictureBoxModelDB";
            this.pictureBoxModelDB.Size = new System.Drawing.Size(137, 32);
            this.pictureBoxModelDB.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxModelDB.TabIndex = 46;
            this.pictureBoxModelDB.TabStop = false;
            this.pictureBoxModelDB.Click += new System.EventHandler(this.pictureBoxModelDB_Click);
            // 
            // radioButtonCustom
            // 
            this.radioButtonCustom.AutoSize = true;
            this.radioButtonCustom.Location = new System.Drawing.Point(11, 183);
            this.radioButtonCustom.Name = "radioButtonCustom";
            this.radioButtonCustom.Size = new System.Drawing.Size(60, 17);
            this.radioButtonCustom.TabIndex = 3;
            this.radioButtonCustom.TabStop = true;
            this.radioButtonCustom.Text = "Custom";
            this.radioButtonCustom.UseVisualStyleBackColor = true;
            this.radioButtonCustom.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonWoai
            // 
            this.radioButtonWoai.AutoSize = true;
            this.radioButtonWoai.Location = new System.Drawing.Point(11, 89);
            this.radioButtonWoai.Name = "radioButtonWoai";
            this.radioButtonWoai.Size = new System.Drawing.Size(54, 17);
            this.radioButtonWoai.TabIndex = 2;
            this.radioButtonWoai.TabStop = true;
            this.radioButtonWoai.Text = "WOAI";
            this.radioButtonWoai.UseVisualStyleBackColor = true;
            this.radioButtonWoai.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonUt2
            // 
            this.radioButtonUt2.AutoSize = true;
            this.radioButtonUt2.Location = new System.Drawing.Point(11, 43);
            this.radioButtonUt2.Name = "radioButtonUt2";
            this.radioButtonUt2.Size = new System.Drawing.Size(105, 17);
            this.radioButtonUt2.TabIndex = 1;
            this.radioButtonUt2.TabStop = true;
            this.radioButtonUt2.Text = "Ultimate Traffic 2";
            this.radioButtonUt2.UseVisualStyleBackColor = true;
            this.radioButtonUt2.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonMt6
            // 
            this.radioButtonMt6.AutoSize = true;
            this.radioButtonMt6.Location = new System.Drawing.Point(11, 20);
            this.radioButtonMt6.Name = "radioButtonMt6";
            this.radioButtonMt6.Size = new System.Drawing.Size(137, 17);
            this.radioButtonMt6.TabIndex = 0;
            this.radioButtonMt6.TabStop = true;
            this.radioButtonMt6.Text = "MyTraffic 6 professional";
            this.radioButtonMt6.UseVisualStyleBackColor = true;
            this.radioButtonMt6.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // cbFlightInfo
            // 
            this.cbFlightInfo.AutoSize = true;
            this.cbFlightInfo.Checked = true;
            this.cbFlightInfo.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbFlightInfo.Location = new System.Drawing.Point(864, 323);
            this.cbFlightInfo.Name = "cbFlightInfo";
            this.cbFlightInfo.Size = new System.Drawing.Size(138, 17);
            this.cbFlightInfo.TabIndex = 50;
            this.cbFlightInfo.Text = "Add flight info to Live AI";
            this.cbFlightInfo.UseVisualStyleBackColor = true;
            this.cbFlightInfo.Click += new System.EventHandler(this.cbFlightInfo_Click);
            // 
            // cbLongNames
            // 
            this.cbLongNames.AutoSize = true;
            this.cbLongNames.Checked = true;
            this.cbLongNames.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbLongNames.Location = new System.Drawing.Point(695, 323);
            this.cbLongNames.Name = "cbLongNames";
            this.cbLongNames.Size = new System.Drawing.Size(129, 17);
            this.cbLongNames.TabIndex = 15;
            this.cbLongNames.Text = "Use real airline names";
            this.cbLongNames.UseVisualStyleBackColor = true;
            this.cbLongNames.Click += new System.EventHandler(this.cbShortNames_Click);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.rbAirline);
            this.groupBox5.Controls.Add(this.rbType);
            this.groupBox5.Controls.Add(this.dgvIcao);
            this.groupBox5.Controls.Add(this.tbfilter);
            this.groupBox5.Controls.Add(this.buttonFilter);
            this.groupBox5.Location = new System.Drawing.Point(780, 17);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(243, 290);
            this.groupBox5.TabIndex = 8;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "ICAO codes";
            // 
            // rbAirline
            // 
            this.rbAirline.AutoSize = true;
            this.rbAirline.Location = new System.Drawing.Point(169, 24);
            this.rbAirline.Name = "rbAirline";
            this.rbAirline.Size = new System.Drawing.Size(53, 17);
            this.rbAirline.TabIndex = 2;
            this.rbAirline.Text = "Airline";
            this.rbAirline.UseVisualStyleBackColor = true;
            this.rbAirline.CheckedChanged += new System.EventHandler(this.rbICAO_CheckedChanged);
            // 
            // rbType
            // 
            this.rbType.AutoSize = true;
            this.rbType.Location = new System.Drawing.Point(17, 24);
            this.rbType.Name = "rbType";
            this.rbType.Size = new System.Drawing.Size(85, 17);
            this.rbType.TabIndex = 1;
            this.rbType.Text = "Aircraft Type";
            this.rbType.UseVisualStyleBackColor = true;
            this.rbType.CheckedChanged += new System.EventHandler(this.rbICAO_CheckedChanged);
            // 
            // dgvIcao
            // 
            this.dgvIcao.AllowUserToDeleteRows = false;
            this.dgvIcao.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvIcao.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ICAO,
            this.Description});
            this.dgvIcao.Location = new System.Drawing.Point(6, 47);
            this.dgvIcao.MultiSelect = false;
            this.dgvIcao.Name = "dgvIcao";
            this.dgvIcao.RowHeadersVisible = false;
            this.dgvIcao.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvIcao.Size = new System.Drawing.Size(231, 207);
            this.dgvIcao.TabIndex = 0;
            this.dgvIcao.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvIcao_CellEndEdit);
            this.dgvIcao.UserAddedRow += new System.Windows.Forms.DataGridViewRowEventHandler(this.dgvIcao_UserAddedRow);
            // 
            // ICAO
            // 
            this.ICAO.HeaderText = "ICAO";
            this.ICAO.MaxInputLength = 4;
            this.ICAO.Name = "ICAO";
            this.ICAO.Width = 45;
            // 
            // Description
            // 
            this.Description.HeaderText = "Description";
            this.Description.Name = "Description";
            this.Description.Width = 165;
            // 
            // tbfilter
            // 
            this.tbfilter.Location = new System.Drawing.Point(6, 260);
            this.tbfilter.Name = "tbfilter";
            this.tbfilter.Size = new System.Drawing.Size(157, 20);
            this.tbfilter.TabIndex = 12;
            // 
            // buttonFilter
            // 
            this.buttonFilter.Location = new System.Drawing.Point(169, 261);
            this.buttonFilter.Name = "buttonFilter";
            this.buttonFilter.Size = new System.Drawing.Size(68, 19);
            this.buttonFilter.TabIndex = 13;
            this.buttonFilter.Text = "Filter";
            this.buttonFilter.UseVisualStyleBackColor = true;
            this.buttonFilter.Click += new System.EventHandler(this.buttonFilter_Click);
            // 
            // gbAddModels
            // 
            this.gbAddModels.Controls.Add(this.buttonClear);
            this.gbAddModels.Controls.Add(this.bCloseAddPanel);
            this.gbAddModels.Controls.Add(this.bRemoveDuplicate);
            this.gbAddModels.Controls.Add(this.buttonMap);
            this.gbAddModels.Controls.Add(this.buttonDefault);
            this.gbAddModels.Controls.Add(this.groupBox1);
            this.gbAddModels.Controls.Add(this.groupBox3);
            this.gbAddModels.Location = new System.Drawing.Point(11, 313);
            this.gbAddModels.Name = "gbAddModels";
            this.gbAddModels.Size = new System.Drawing.Size(652, 181);
            this.gbAddModels.TabIndex = 9;
            this.gbAddModels.TabStop = false;
            this.gbAddModels.Text = "Add models to database";
            // 
            // buttonClear
            // 
            this.buttonClear.Location = new System.Drawing.Point(524, 19);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(108, 28);
            this.buttonClear.TabIndex = 10;
            this.buttonClear.Text = "Clear list";
            this.buttonClear.UseVisualStyleBackColor = true;
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // bCloseAddPanel
            // 
            this.bCloseAddPanel.Image = global::BellaRia.Properties.Resources.ASX_CollapseChevronUp_blue_16x;
            this.bCloseAddPanel.Location = new System.Drawing.Point(6, 19);
            this.bCloseAddPanel.Name = "bCloseAddPanel";
            this.bCloseAddPanel.Size = new System.Drawing.Size(21, 21);
            this.bCloseAddPanel.TabIndex = 14;
            this.bCloseAddPanel.UseVisualStyleBackColor = true;
            this.bCloseAddPanel.Click += new System.EventHandler(this.bCloseAddPanel_Click);
            // 
            // bRemoveDuplicate
            // 
            this.bRemoveDuplicate.Location = new System.Drawing.Point(524, 100);
            this.bRemoveDuplicate.Name = "bRemoveDuplicate";
            this.bRemoveDuplicate.Size = new System.Drawing.Size(108, 23);
            this.bRemoveDuplicate.TabIndex = 13;
            this.bRemoveDuplicate.Text = "Remove duplicates";
            this.bRemoveDuplicate.UseVisualStyleBackColor = true;
            this.bRemoveDuplicate.Click += new System.EventHandler(this.bRemoveDuplicate_Click);
            // 
            // buttonMap
            // 
            this.buttonMap.Location = new System.Drawing.Point(524, 62);
            this.buttonMap.Name = "buttonMap";
            this.buttonMap.Size = new System.Drawing.Size(108, 23);
            this.buttonMap.TabIndex = 12;
            this.buttonMap.Text = "Map";
            this.buttonMap.UseVisualStyleBackColor = true;
            this.buttonMap.Click += new System.EventHandler(this.buttonMapClick);
            // 
            // buttonDefault
            // 
            this.buttonDefault.Location = new System.Drawing.Point(524, 141);
            this.buttonDefault.Name = "buttonDefault";
            this.buttonDefault.Size = new System.Drawing.Size(108, 28);
            this.buttonDefault.TabIndex = 11;
            this.buttonDefault.Text = "Restore default";
            this.buttonDefault.UseVisualStyleBackColor = true;
            this.buttonDefault.Click += new System.EventHandler(this.buttonDefault_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.duplicateToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.resetToolStripMenuItem,
            this.markAsBrokenToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(156, 92);
            this.contextMenuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenuStrip1_ItemClicked);
            // 
            // duplicateToolStripMenuItem
            // 
            this.duplicateToolStripMenuItem.Name = "duplicateToolStripMenuItem";
            this.duplicateToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.duplicateToolStripMenuItem.Text = "Duplicate";
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            // 
            // resetToolStripMenuItem
            // 
            this.resetToolStripMenuItem.Name = "resetToolStripMenuItem";
            this.resetToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.resetToolStripMenuItem.Text = "Reset";
            // 
            // markAsBrokenToolStripMenuItem
            // 
            this.markAsBrokenToolStripMenuItem.Name = "markAsBrokenToolStripMenuItem";
            this.markAsBrokenToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.markAsBrokenToolStripMenuItem.Text = "Mark as broken";
            // 
            // bSimAiNetworked
            // 
            this.bSimAiNetworked.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bSimAiNetworked.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bSimAiNetworked.Location = new System.Drawing.Point(728, 458);
            this.bSimAiNetworked.Name = "bSimAiNetworked";
            this.bSimAiNetworked.Size = new System.Drawing.Size(123, 31);
            this.bSimAiNetworked.TabIndex = 14;
            this.bSimAiNetworked.Text = "Networked setup";
            this.bSimAiNetworked.UseVisualStyleBackColor = true;
            this.bSimAiNetworked.Click += new System.EventHandler(this.bSimAiNetworked_Click);
            // 
            // gbOpenAddPanel
            // 
            this.gbOpenAddPanel.Controls.Add(this.bOpenAddPanel);
            this.gbOpenAddPanel.Location = new System.Drawing.Point(11, 313);
            this.gbOpenAddPanel.Name = "gbOpenAddPanel";
            this.gbOpenAddPanel.Size = new System.Drawing.Size(652, 54);
            this.gbOpenAddPanel.TabIndex = 15;
            this.gbOpenAddPanel.TabStop = false;
            this.gbOpenAddPanel.Text = "Add models to database";
            // 
            // bOpenAddPanel
            // 
            this.bOpenAddPanel.Image = global::BellaRia.Properties.Resources.ASX_CollapseChevronDown_blue_16x;
            this.bOpenAddPanel.Location = new System.Drawing.Point(6, 19);
            this.bOpenAddPanel.Name = "bOpenAddPanel";
            this.bOpenAddPanel.Size = new System.Drawing.Size(21, 21);
            this.bOpenAddPanel.TabIndex = 15;
            this.bOpenAddPanel.UseVisualStyleBackColor = true;
            this.bOpenAddPanel.Click += new System.EventHandler(this.bOpenAddPanel_Click);
            // 
            // bResetBroken
            // 
            this.bResetBroken.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bResetBroken.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bResetBroken.Location = new System.Drawing.Point(670, 404);
            this.bResetBroken.Name = "bResetBroken";
            this.bResetBroken.Size = new System.Drawing.Size(105, 48);
            this.bResetBroken.TabIndex = 51;
            this.bResetBroken.Text = "Reset all broken models";
            this.bResetBroken.UseVisualStyleBackColor = true;
            this.bResetBroken.Click += new System.EventHandler(this.bResetBroken_Click);
            // 
            // bTransponderDb
            // 
            this.bTransponderDb.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bTransponderDb.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bTransponderDb.Location = new System.Drawing.Point(670, 350);
            this.bTransponderDb.Name = "bTransponderDb";
            this.bTransponderDb.Size = new System.Drawing.Size(105, 48);
            this.bTransponderDb.TabIndex = 52;
            this.bTransponderDb.Text = "Transponder assignments";
            this.bTransponderDb.UseVisualStyleBackColor = true;
            this.bTransponderDb.Click += new System.EventHandler(this.bTransponderDb_Click);
            // 
            // bHelMil
            // 
            this.bHelMil.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bHelMil.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bHelMil.Location = new System.Drawing.Point(787, 350);
            this.bHelMil.Name = "bHelMil";
            this.bHelMil.Size = new System.Drawing.Size(104, 48);
            this.bHelMil.TabIndex = 53;
            this.bHelMil.Text = "GA, Helicopters \r\n&&\r\nMilitary";
            this.bHelMil.UseVisualStyleBackColor = true;
            this.bHelMil.Click += new System.EventHandler(this.bHelMil_Click);
            // 
            // bVirtualHelipads
            // 
            this.bVirtualHelipads.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bVirtualHelipads.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bVirtualHelipads.Location = new System.Drawing.Point(786, 404);
            this.bVirtualHelipads.Name = "bVirtualHelipads";
            this.bVirtualHelipads.Size = new System.Drawing.Size(104, 48);
            this.bVirtualHelipads.TabIndex = 54;
            this.bVirtualHelipads.Text = "Manage Virtual Helipads";
            this.bVirtualHelipads.UseVisualStyleBackColor = true;
            this.bVirtualHelipads.Click += new System.EventHandler(this.bVirtualHelipads_Click);
            // 
            // AircraftDatabase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1067, 506);
            this.Controls.Add(this.bVirtualHelipads);
            this.Controls.Add(this.bHelMil);
            this.Controls.Add(this.bTransponderDb);
            this.Controls.Add(this.bResetBroken);
            this.Controls.Add(this.cbFlightInfo);
            this.Controls.Add(this.cbLongNames);
            this.Controls.Add(this.bSimAiNetworked);
            this.Controls.Add(this.gbAddModels);
            this.Controls.Add(this.gbOpenAddPanel);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSubmit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AircraftDatabase";
            this.Text = "Manage the aircraft model assignment database";
            this.TopMost = true;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvAirPlanes)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxModelDB)).EndInit();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvIcao)).EndInit();
            this.gbAddModels.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.gbOpenAddPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
