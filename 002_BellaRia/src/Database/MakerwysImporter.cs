/*
 * Fills the runway database from a comma-separated MAKERWYS runways file that the user picks. Each
 * line with at least seven fields becomes one runway record. The first runway seen for an ICAO
 * code also creates that airport, and later runways can only raise the airport's longest-runway
 * length. The database is cleared once a file is confirmed, and the inserts are grouped into
 * transactions, with a final commit at the end. The text box shows the stored runway count when
 * the form opens and every 500 rows during an import.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;
using System.Windows.Forms;

namespace BellaRia.Database
{  
    public partial class MakerwysImporter : Form
    {
        private Definitions profile = Definitions.Instance;

        public MakerwysImporter()
        {
            InitializeComponent();
            // Shows the number of runways already in the database before any import.
            tbRwys.Text = "" + profile.rwDB.GetNumberOfRunways();
        }

        private void bImport_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Please select the MAKERWYS file \"runways.csv\":";
            openFileDialog.FileName = "runways.csv";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv";
            openFileDialog.FilterIndex = 2;
            // For FSX and FSX SE the dialog starts in the folder of the fsx process path,
            // otherwise in the folder of the prepar3d one. The folder is used only if
            // GetProcessPath names an existing file; if not, the dialog's default folder applies.
            if (MainDialog.Instance.actualSim == SIMULATOR.FSX || 
                MainDialog.Instance.actualSim == SIMULATOR.FSX_SE)
            {
                FileInfo fsx = new FileInfo(profile.GetProcessPath("fsx"));
                if (fsx.Exists)
                {
                    openFileDialog.InitialDirectory = fsx.DirectoryName;
                }
            }
            else
            {
                FileInfo p3d = new FileInfo(profile.GetProcessPath("prepar3d"));
                if (p3d.Exists)
                {
                    openFileDialog.InitialDirectory = p3d.DirectoryName;
                }
            }
            openFileDialog.Multiselect = false;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                Cursor = System.Windows.Forms.Cursors.WaitCursor;
                // Runs only after the user confirms a file, so cancelling the dialog leaves the
                // database untouched.
                profile.rwDB.ClearDatabase();
                FileInfo fi = new FileInfo(openFileDialog.FileName);
                try
                {
                    using (StreamReader sr = new StreamReader(openFileDialog.FileName, Encoding.Default, true))
                    {
                        String line = null;
                        List<String> addedAirports = new List<string>();
                        profile.rwDB.BeginTransaction();
                        int count = 0;
                        int rwcount = 0;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Lines are split on plain commas with no quote handling. Lines with
                            // fewer than seven fields, such as blank lines, are skipped.
                            string[] array = line.Split(',');
                            if (array.Length >= 7)
                            {
                                string ICAO = array[0].Trim().ToUpper();
                                //  icao,namerw,lat,lon,elevm,heading,lengthm,widthm,type,?,?,?,orientation
                                //  LOWG,08,46.66165663,14.30118964,448,54,801,23,2,0,3,0.1200000048,1
                                //  LEMO,10R,40.2309698,-3.566671324,609,104,3485,45,1,0,0,0,0
                                int length = int.Parse(array[6]);
                                RunwayInformation rwInfo = new RunwayInformation();
                                rwInfo.icao = ICAO;
                                // Coordinates and heading are parsed as decimal with
                                // profile.numberFormat rather than the current culture, then
                                // converted to double.
                                rwInfo.latitude = System.Convert.ToDouble(decimal.Parse(array[2], profile.numberFormat));
                                rwInfo.longitude = System.Convert.ToDouble(decimal.Parse(array[3], profile.numberFormat));
                                rwInfo.heading = System.Convert.ToDouble(decimal.Parse(array[5], profile.numberFormat));
                                // Any decimals of the heading are dropped, e.g. 54 gives 5 and
                                // 104.6 gives 10.
                                rwInfo.rwnum = (int)(rwInfo.heading / 10);
                                // rwcount counts the runways added and drives the progress
                                // display, while count drives the commits.
                                rwcount++;
                                profile.rwDB.AddRunway(rwInfo);
                                if (rwcount % 500 == 0)
                                {
                                    tbRwys.Text = "" + rwcount;
                                    // DoEvents lets the form repaint the new count during this
                                    // long loop on the UI thread.
                                    Application.DoEvents();
                                }
                                // An airport's position comes from its first runway line, and its
                                // elevation from field 4 of that line (448 in the LOWG sample).
                                // rwlength ends up as the largest field-6 length seen for that
                                // code, so lengths 801 and then 3485 give 3485.
                                AirportInformation aInfo = profile.rwDB.GetAirport(ICAO);
                                if (aInfo != null)
                                {
                                    if (length > aInfo.rwlength)
                                    {
                                        aInfo.rwlength = length;
                                        profile.rwDB.UpdateAirport(aInfo);
                                    }
                                }
                                else
                                {
                                    AirportInformation ai = new AirportInformation();
                                    ai.latitude = rwInfo.latitude;
                                    ai.longitude = rwInfo.longitude;
                                    ai.altitude = System.Convert.ToDouble(decimal.Parse(array[4], profile.numberFormat));
                                    ai.icao = ICAO;
                                    ai.rwlength = length;
                                    addedAirports.Add(ai.icao);
                                    profile.rwDB.AddAirport(ai);
                                    count++;
                                }
                                // Each runway adds one and each new airport adds one more, so a
                                // batch is committed after 498 such increments. For example, 249
                                // lines that each create a new airport close a batch.
                                count++;
                                if (count >= 498)
                                {
                                    count = 0;
                                    profile.rwDB.CommitTransaction();
                                    profile.rwDB.BeginTransaction();
                                }
                            }
                        }
                        sr.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Logs the message and the stack trace, then warns the user. The loop does not
                    // resume, so later lines in the file are not imported.
                    profile.logIt("Import failed: " + ex.Message);
                    profile.logIt("Import failed: " + ex.StackTrace);
                    MessageBox.Show(this, "Import failed: " + ex.Message + "\nThe runway database may be incomplete.", "Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // Runs even after an exception, so everything read before the failing line is
                    // kept. Failures are logged and shown to the user.
                    profile.rwDB.CommitTransaction();
                }
                // The cursor is reset after success and after failure alike, because the catch
                // does not rethrow.
                Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
