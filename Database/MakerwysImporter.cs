/*
 * Imports a MAKERWYS runway CSV chosen by the user into the shared runway database held by
 * Definitions.Instance, replacing what was stored before. The import button clears the database,
 * reads the file line by line, adds a runway record for each usable row, and creates or updates
 * one airport record per ICAO code as rows arrive. Writes are grouped into transactions that are
 * committed in batches and once more at the end, so the begin and commit calls must stay paired.
 * The text box shows the stored runway count when the window opens and the progress during an
 * import.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Data.SQLite;
using LockheedMartin.Prepar3D.SimConnect;
using System.Diagnostics;
using BellaRia;

namespace BellaRia.Database
{
    /// <summary>
    /// Replaces the runway database with a runways.csv file and derives one airport per ICAO code.
    /// </summary>
    public class MakerwysImporter : Form
    {
        private Button bImport;
        private TextBox tbRwys;
        private Label label1;
        private Button bClose;

        /// <summary>
        /// Shared singleton that holds the runway database, the number format used for parsing and
        /// the simulator process paths; every database call in this form goes through it.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        private System.ComponentModel.IContainer components = null;

        public MakerwysImporter()
        {
            InitializeComponent();
            // Shows how many runways are already stored when the window opens; the same box later
            // shows import progress.
            tbRwys.Text = "" + profile.rwDB.GetNumberOfRunways();
        }

        /// <summary>
        /// Runs the whole import on the UI thread; nothing is cleared unless the user confirms the
        /// dialog, so cancelling leaves the database untouched.
        /// </summary>
        private void bImport_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Title = "Please select the MAKERWYS file " + '"' + "runways.csv" + '"' + ":";
            openFileDialog1.FileName = "runways.csv";
            openFileDialog1.Filter = "CSV files (*.csv)|*.csv";
            openFileDialog1.FilterIndex = 2;
            // Starts the dialog in the running simulator's folder when its process path exists.
            if (MainDialog.Instance.actualSim == SIMULATOR.FSX || MainDialog.Instance.actualSim == SIMULATOR.FSX_SE)
            {
                FileInfo fi = new FileInfo(profile.GetProcessPath("fsx"));
                if (fi.Exists) openFileDialog1.InitialDirectory = fi.DirectoryName;
            }
            else
            {
                FileInfo fi = new FileInfo(profile.GetProcessPath("prepar3d"));
                if (fi.Exists) openFileDialog1.InitialDirectory = fi.DirectoryName;
            }
            openFileDialog1.Multiselect = false;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                this.Cursor = Cursors.WaitCursor;
                // The database is emptied before reading, so a failed import keeps only the
                // batches committed before the failure.
                profile.rwDB.ClearDatabase();
                FileInfo imfi = new FileInfo(openFileDialog1.FileName);
                try
                {
                    // Reads with the system default encoding unless a byte order mark at the start
                    // of the file names another one.
                    StreamReader sr = new StreamReader(openFileDialog1.FileName, System.Text.Encoding.Default, true);
                    string line;
                    List<string> processedIcaos = new List<string>();
                    // Opens the first batch; every later commit is followed at once by a new
                    // begin, so one transaction stays open until the finally block commits it.
                    profile.rwDB.BeginTransaction();
                    // Counts writes in the current batch and is reset to zero at each commit.
                    int n = 0;
                    // Counts all runways added so far and drives the progress display.
                    int m = 0;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // A row needs at least seven comma fields: ICAO 0, latitude 2, longitude
                        // 3, altitude 4, heading 5, length 6. A plain split, so quoted commas are
                        // not handled.
                        string[] sl = line.Split(new char[] { ',' });
                        if (sl.Length >= 7)
                        {
                            string icao = sl[0].Trim().ToUpper();
                            // A length field that is not an integer, such as a header row with
                            // seven or more fields, throws here and ends the import at that row;
                            // batches committed earlier remain in the database.
                            int len = int.Parse(sl[6]);
                            RunwayInformation ri = new RunwayInformation();
                            ri.icao = icao;
                            // Coordinates are parsed as decimal with the profile's number format,
                            // so the decimal separator follows that format and not the machine
                            // culture.
                            ri.latitude = Convert.ToDouble(decimal.Parse(sl[2],profile.numberFormat));
                            ri.longitude = Convert.ToDouble(decimal.Parse(sl[3], profile.numberFormat));
                            ri.heading = Convert.ToDouble(decimal.Parse(sl[5], profile.numberFormat));
                            // Runway number is the whole heading divided by ten, so 273 gives 27.
                            // Any decimals of the heading are dropped.
                            ri.rwnum = (int)(ri.heading / 10);
                            m++;
                            profile.rwDB.AddRunway(ri);
                            // Every 500 runways the count is shown and DoEvents lets the window
                            // repaint, which also processes user input during the import.
                            if ((m % 500) == 0)
                            {
                                tbRwys.Text = "" + m;
                                Application.DoEvents();
                            }
                            // The first runway of an airport supplies its position and altitude.
                            // Later runways only raise the stored length when longer.
                            AirportInformation ai = profile.rwDB.GetAirport(icao);
                            if (ai != null)
                            {
                                if (len > ai.rwlength)
                                {
                                    ai.rwlength = len;
                                    profile.rwDB.UpdateAirport(ai);
                                }
                            }
                            else
                            {
                                AirportInformation aii = new AirportInformation();
                                aii.latitude = ri.latitude;
                                aii.longitude = ri.longitude;
                                // Altitude is read only when the airport is created, so later rows
                                // for the same ICAO never change it.
                                aii.altitude = Convert.ToDouble(decimal.Parse(sl[4], profile.numberFormat));
                                aii.icao = icao;
                                aii.rwlength = len;
                                processedIcaos.Add(aii.icao);
                                profile.rwDB.AddAirport(aii);
                                // This extra increment counts the airport write. Together with the
                                // shared increment below, a row that creates an airport adds two,
                                // so a file of only new-airport rows commits after 249 rows (249 ×
                                // 2 = 498).
                                n++;
                            }
                            // Counts writes toward a batch. A row that creates an airport adds
                            // two, one for the runway and one for the airport.
                            n++;
                            // Commits and opens a new transaction after about 498 counted writes,
                            // keeping each transaction bounded.
                            if (n >= 498)
                            {
                                n = 0;
                                profile.rwDB.CommitTransaction();
                                profile.rwDB.BeginTransaction();
                            }
                        }
                    }
                    sr.Close();
                }
                catch (Exception ex)
                {
                    // Logs both the message and the stack trace, then warns that the data may be
                    // partial, because rows read before the failure were already written.
                    profile.logIt("Import failed: " + ex.Message);
                    profile.logIt("Import failed: " + ex.StackTrace);
                    MessageBox.Show(this, "Import failed: " + ex.Message + "\nThe runway database may be incomplete.", "Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // Commits the last open batch, also after a failure, which is logged and shown.
                    profile.rwDB.CommitTransaction();
                }
                // Runs after the catch block, so the wait cursor is reset after a handled failure
                // as well.
                this.Cursor = Cursors.Default;
            }
        }
        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Disposes the designer components only on explicit disposal, then lets the base form
        /// release its controls.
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
        /// Builds the fixed layout, wires both buttons to their click handlers and makes the count
        /// box read-only, so only code updates it.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MakerwysImporter));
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
    }
}
