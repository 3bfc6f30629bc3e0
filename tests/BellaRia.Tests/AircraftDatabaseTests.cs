/*
 * Drives the AI model database dialog of the main form end to end: choosing a model set, scanning
 * an aircraft folder, mapping type and airline codes, saving to the XML file in the documents
 * folder, and editing rows through the row menu. Most tests first put the one shared Definitions
 * profile back on the custom set with an empty model list, then open the dialog, click its buttons
 * or raise its grid handlers inside App.Ui, and check both the grid and the files on disk. Tests
 * that change shared state (the ICAO file, the two profile options, the chosen model set) put it
 * back in finally blocks. The xUnit collection "program" keeps these tests from running in
 * parallel with the rest of that collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;
using static BellaRia.Tests.ModelDialogs;

namespace BellaRia.Tests
{
    /// <summary>The AI model database dialog (main window button "Aircraft database...").</summary>
    [Collection("program")]
    public class AircraftDatabaseTests
    {
        /// <summary>
        /// Read afresh on each use, but always the same Definitions.Instance, so whatever one test
        /// leaves in the profile is what the next test starts from.
        /// </summary>
        static Definitions Profile { get { return Definitions.Instance; } }

        /// <summary>Custom model set, its documents copy seeded again from Default (no models).</summary>
        static void StartFromDefaultCustomSet()
        {
            // Order matters here: the set type is switched before the file is deleted and the
            // database is read again, so ReadAircraftDatabase loads the custom set, and models
            // saved by an earlier test cannot carry over. SimObjectsDir is set last so that Scan
            // reads the expected folder.
            App.Ui(() =>
            {
                Profile.AiModelsType = Definitions.CUSTOM_MODELS;
                File.Delete(Path.Combine(Profile.documentsPath, "BellaRia_Aircraft_DB_custom.xml"));
                Profile.ReadAircraftDatabase();
                Profile.SimObjectsDir = SimObjects;
            });
        }

        /// <summary>
        /// Column layout as the asserts use it: 0 folder, 1 callsign, 2 "variation|type", 3 title,
        /// 4 type code, 5 airline code, 6 parking types.
        /// </summary>
        static DataGridView Models(Form db) { return (DataGridView)Find(db, "dgvAirPlanes"); }

        /// <summary>
        /// Null cells stay null rather than becoming "", so the expected rows with "" show that the
        /// dialog stores empty strings in the unmapped code columns.
        /// </summary>
        static string[] Row(DataGridViewRow r) { return r.Cells.Cast<DataGridViewCell>().Select(c => c.Value == null ? null : c.Value.ToString()).ToArray(); }

        /// <summary>
        /// Single fails when no row or more than one row carries the title, so every RowOf call
        /// also checks that titles are unique.
        /// </summary>
        static DataGridViewRow RowOf(Form db, string title) { return Models(db).Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[3].Value == title); }

        /// <summary>
        /// Deserializes the saved file with the same XmlSerializer type used to write it, so the
        /// asserts check what reached the disk and not the dialog's memory.
        /// </summary>
        static AiModelDatabase ReadDocumentsFile(string file)
        {
            using (var r = new StreamReader(Path.Combine(Profile.documentsPath, file)))
                return (AiModelDatabase)new XmlSerializer(typeof(AiModelDatabase)).Deserialize(r);
        }

        /// <summary>Opens the dialog and scans the simulator aircraft stand-in folder.</summary>
        static Form OpenAndScan()
        {
            StartFromDefaultCustomSet();
            var db = OpenAircraftDatabase();
            App.Ui(() =>
            {
                ((Button)Find(db, "bOpenAddPanel")).PerformClick();
                ((Button)Find(db, "buttonScan")).PerformClick();
            });
            return db;
        }

        /// <summary>Opens the row menu on a model row as a right click does and clicks an item.</summary>
        static void RowMenu(Form db, int row, string item)
        {
            // The right-button mouse-down at column 3 of the row is raised first, before the menu
            // is read, so the item lookup sees the menu as it stands for that row. The item is
            // matched by its text, and Single fails on a missing or repeated text. The click
            // handler is raised only after the item is checked as enabled.
            App.Ui(() =>
            {
                var grid = Models(db);
                Raise(db, "DgvAirPlanes_MouseDown", grid, AtCell(grid, MouseButtons.Right, 3, row));
                var menu = grid.ContextMenuStrip;
                var it = menu.Items.Cast<ToolStripItem>().Single(i => i.Text == item);
                Assert.True(it.Enabled, item + " is not offered");
                Raise(db, "contextMenuStrip1_ItemClicked", menu, new ToolStripItemClickedEventArgs(it));
                menu.Close();
            });
        }

        /// <summary>
        /// A one-model WOAI file is written before the dialog opens, so that clicking the WOAI
        /// button has something to read. The constructor arguments ("AI Dash 8", "AI Dash 8-400
        /// Flybe", "JACKET", "Flybe", "GATE") appear in the grid as folder, callsign, airline,
        /// title, and then the mapped DH8D and BEE before GATE, which shows that grid order differs
        /// from constructor order.
        /// </summary>
        [Fact]
        public void ChoosingAModelSetReadsItsDatabaseAndTheMainLogoFollows()
        {
            StartFromDefaultCustomSet();
            var set = new AiModelDatabase { version = 1, models = new System.Collections.Generic.List<AiModel> { new AiModel("AI Dash 8", "AI Dash 8-400 Flybe", "JACKET", "Flybe", "GATE") }, brokenModels = new System.Collections.Generic.List<string>() };
            set.models[0].typeMappings = new System.Collections.Generic.List<string> { "DH8D" };
            set.models[0].airlineMapping = "BEE";
            using (var w = new StreamWriter(Path.Combine(Profile.documentsPath, "BellaRia_Aircraft_DB_WOAI.xml")))
                new XmlSerializer(typeof(AiModelDatabase)).Serialize(w, set);
            var db = OpenAircraftDatabase();
            try
            {
                // The logo is captured before the switch so that NotSame can show the main
                // window's image was replaced, not just redrawn.
                var logo = App.Ui(() => ((PictureBox)Find(App.Form, "pictureBoxModelDB")).Image);
                App.Ui(() => ((RadioButton)Find(db, "radioButtonWoai")).PerformClick());
                App.Ui(() =>
                {
                    Assert.Equal(Definitions.WOAI_MODELS, Profile.AiModelsType);
                    Assert.Equal(new[] { "AI Dash 8", "JACKET", "Flybe", "AI Dash 8-400 Flybe", "DH8D", "BEE", "GATE" }, Models(db).Rows.Cast<DataGridViewRow>().Select(Row).Single());
                    Assert.NotSame(logo, ((PictureBox)Find(App.Form, "pictureBoxModelDB")).Image);
                });
                // The Default copy of a set the documents folder lacks is taken over.
                App.Ui(() => ((RadioButton)Find(db, "radioButtonFlai")).PerformClick());
                App.Ui(() =>
                {
                    Assert.Equal(Definitions.FLAI_MODELS, Profile.AiModelsType);
                    Assert.True(File.Exists(Path.Combine(Profile.documentsPath, "BellaRia_Aircraft_DB_FLAI.xml")));
                    Assert.Equal(0, Models(db).Rows.Count);
                });
            }
            finally
            {
                // The custom set is restored so later tests do not start from FLAI.
                CloseDialogs();
                StartFromDefaultCustomSet();
            }
        }

        /// <summary>
        /// Scan fills the grid, Map fills columns 4 and 5, and Submit writes the file. Then a live
        /// aircraft with callsign DLH8400 and type B744, looked up through the profile, must
        /// receive the scanned Lufthansa cargo model.
        /// </summary>
        [Fact]
        public void ScanMapAndSaveFillTheDatabaseThatLiveAircraftTakeTheirModelsFrom()
        {
            var db = OpenAndScan();
            try
            {
                App.Ui(() =>
                {
                    Assert.Equal(SimObjects, Find(db, "textBoxSource").Text);
                    // Every scanned title must be one of the expected livery titles; Superset does
                    // not require that all of them appear.
                    Assert.Superset(new HashSet<string>(StandInLiveries), new HashSet<string>(Models(db).Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[3].Value)));
                    Assert.Equal(new[] { "AI Boeing 737-800", "RYANAIR", "Ryanair|737-800", "AI Boeing 737-800 Ryanair", "", "", "GATE,RAMP" }, Row(RowOf(db, "AI Boeing 737-800 Ryanair")));
                    Assert.Equal(new[] { "AI EC135", "CHRISTOPH", "ADAC Luftrettung|EC135", "AI Eurocopter EC135 ADAC", "", "", "RAMP" }, Row(RowOf(db, "AI Eurocopter EC135 ADAC")));
                    ((Button)Find(db, "buttonMap")).PerformClick();
                    Assert.Equal(new[] { "B738", "RYR" }, Row(RowOf(db, "AI Boeing 737-800 Ryanair")).Skip(4).Take(2));
                    Assert.Equal(new[] { "A320", "BAW" }, Row(RowOf(db, "AI Airbus A320 British Airways")).Skip(4).Take(2));
                    Assert.Equal(new[] { "B744", "DLH" }, Row(RowOf(db, "AI Boeing 747-400F Lufthansa Cargo")).Skip(4).Take(2));
                });
                Assert.Contains("Changes have been saved", ClickAndAnswer(db, "buttonSubmit", "OK"));
                var saved = ReadDocumentsFile("BellaRia_Aircraft_DB_custom.xml");
                // The counts being equal shows that each grid row is written as one model.
                Assert.Equal(App.Ui(() => Models(db).Rows.Count), saved.models.Count);
                var cargo = saved.models.Single(m => m.modelName == "AI Boeing 747-400F Lufthansa Cargo");
                Assert.Equal(new[] { "B744" }, cargo.typeMappings);
                Assert.Equal("DLH", cargo.airlineMapping);
                Assert.True(cargo.IsCargoPlane);

                var live = App.Ui(() =>
                {
                    var ai = new AiAircraft("DLH8400", "3c4b26", 0, null, new GeoLocation(47.5, 8.5, 9000));
                    ai.displayedType = "B744";
                    // The airline is taken from the flight number DLH8400, and it must match the
                    // DLH airline mapping saved for the cargo model together with type B744 for
                    // that model to be chosen.
                    ai.airline = Profile.GetAirlineForFlight("DLH8400");
                    Profile.GetModelFromDatabase(ai);
                    return ai;
                });
                Assert.Equal("AI Boeing 747-400F Lufthansa Cargo", live.title);
                // False shows that the title came from the database and not from a fallback model.
                Assert.False(live.isDefaultModel);
            }
            finally { CloseDialogs(); }
        }

        /// <summary>
        /// The ICAO table file is read into memory first, because submitting writes the new EDW
        /// code into it. The finally block writes the text back and reloads it with ReadXML.
        /// Double-clicking a code row assigns that code to every selected model row: B06 goes to
        /// column 4 of both the F-16 and the EC135.
        /// </summary>
        [Fact]
        public void CodesFromTheIcaoTableAreAssignedToTheSelectedModelsAndEditedCodesAreSaved()
        {
            string icaoFile = Path.GetFullPath(Profile.icaoFile);
            string original = File.ReadAllText(icaoFile);
            var db = OpenAndScan();
            try
            {
                App.Ui(() =>
                {
                    var models = Models(db);
                    var codes = (DataGridView)Find(db, "dgvIcao");
                    models.ClearSelection();
                    RowOf(db, "AI F-16 Falcon USAF").Selected = true;
                    RowOf(db, "AI Eurocopter EC135 ADAC").Selected = true;
                    var b06 = codes.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "B06");
                    codes.CurrentCell = b06.Cells[0];
                    Raise(db, "dgvIcao_DoubleClicked", codes, AtCell(codes, MouseButtons.Left, 0, b06.Index));
                    Assert.Equal("B06", RowOf(db, "AI F-16 Falcon USAF").Cells[4].Value);
                    Assert.Equal("B06", RowOf(db, "AI Eurocopter EC135 ADAC").Cells[4].Value);

                    ((RadioButton)Find(db, "rbAirline")).Checked = true;
                    Find(db, "tbfilter").Text = "swiss";
                    ((Button)Find(db, "buttonFilter")).PerformClick();
                    // IsNewRow excludes the grid's blank entry row. The filter "swiss" on airlines
                    // leaves exactly SWR and n/a.
                    Assert.Equal(new[] { "n/a", "SWR" }, codes.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => (string)r.Cells[0].Value).OrderBy(c => c));
                    var swr = codes.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "SWR");
                    codes.CurrentCell = swr.Cells[0];
                    // The F-16 is still selected from before, so the airline code SWR lands in its
                    // column 5.
                    Raise(db, "dgvIcao_DoubleClicked", codes, AtCell(codes, MouseButtons.Left, 0, swr.Index));
                    Assert.Equal("SWR", RowOf(db, "AI F-16 Falcon USAF").Cells[5].Value);

                    // A new code typed into the table
                    var added = codes.Rows[codes.Rows.Add("EDW", "Edelweiss Air")];
                    // Adding a row in code does not end an edit, so CellEndEdit is raised for
                    // column 1 by hand; the enabled Submit button shows that the change was
                    // noticed.
                    Raise(db, "dgvIcao_CellEndEdit", codes, new DataGridViewCellEventArgs(1, added.Index));
                    Assert.True(Find(db, "buttonSubmit").Enabled);
                });
                ClickAndAnswer(db, "buttonSubmit", "OK");
                Assert.Contains("<ICAO>EDW</ICAO>", File.ReadAllText(icaoFile));
                // After the save, the EC135 holds B06 as its only type mapping.
                Assert.Contains(ReadDocumentsFile("BellaRia_Aircraft_DB_custom.xml").models, m => m.modelName == "AI Eurocopter EC135 ADAC" && m.typeMappings.SequenceEqual(new[] { "B06" }));
            }
            finally
            {
                CloseDialogs();
                File.WriteAllText(icaoFile, original);
                App.Ui(() => Profile.ReadXML());
            }
        }

        /// <summary>
        /// The set is saved first so the file holds models. Clear empties only the grid, and Scan
        /// refills it. Restore Default, answered Yes, then goes back to the bundled set, which has
        /// no models, so the grid, the file and Profile.aiDB all end empty. The grid is polled for
        /// up to 5000 ms rather than checked once.
        /// </summary>
        [Fact]
        public void ClearEmptiesTheListAndRestoreDefaultGoesBackToTheBundledSet()
        {
            var db = OpenAndScan();
            try
            {
                ClickAndAnswer(db, "buttonSubmit", "OK");
                Assert.Equal(App.Ui(() => Models(db).Rows.Count), ReadDocumentsFile("BellaRia_Aircraft_DB_custom.xml").models.Count);
                App.Ui(() => ((Button)Find(db, "buttonClear")).PerformClick());
                App.Ui(() => Assert.Equal(0, Models(db).Rows.Count));
                App.Ui(() => ((Button)Find(db, "buttonScan")).PerformClick());
                ClickAndAnswer(db, "buttonDefault", "Yes");
                Assert.True(App.WaitFor(() => Models(db).Rows.Count == 0, 5000));
                Assert.Empty(ReadDocumentsFile("BellaRia_Aircraft_DB_custom.xml").models);
                Assert.Empty(App.Ui(() => Profile.aiDB.models));
            }
            finally { CloseDialogs(); }
        }

        /// <summary>
        /// Duplicate inserts a copy of row 0 directly below it; Take(6) compares columns 0 to 5 and
        /// leaves parking out. Remove duplicate brings the count back to n with n distinct titles.
        /// </summary>
        [Fact]
        public void RowMenuDuplicatesDeletesAndMarksModelsAndBrokenModelsCanAllBeReset()
        {
            var db = OpenAndScan();
            int n = App.Ui(() => Models(db).Rows.Count);
            try
            {
                RowMenu(db, 0, "Duplicate");
                App.Ui(() =>
                {
                    Assert.Equal(n + 1, Models(db).Rows.Count);
                    Assert.Equal(Row(Models(db).Rows[0]).Take(6), Row(Models(db).Rows[1]).Take(6));
                    ((Button)Find(db, "bRemoveDuplicate")).PerformClick();
                    Assert.Equal(n, Models(db).Rows.Count);
                    Assert.Equal(n, Models(db).Rows.Cast<DataGridViewRow>().Select(r => r.Cells[3].Value).Distinct().Count());
                });
                // After the duplicate is removed the last row is n - 1, and its title is kept to
                // show that Delete removes exactly that model.
                string deleted = App.Ui(() => (string)Models(db).Rows[n - 1].Cells[3].Value);
                RowMenu(db, n - 1, "Delete");
                App.Ui(() => Assert.DoesNotContain(Models(db).Rows.Cast<DataGridViewRow>(), r => (string)r.Cells[3].Value == deleted));

                string broken = App.Ui(() => (string)Models(db).Rows[2].Cells[3].Value);
                // Marking adds the title to Profile.aiDB.brokenModels, colors the row OrangeRed
                // and enables bResetBroken; the row menu's Reset removes that single entry again.
                RowMenu(db, 2, "Mark as broken");
                App.Ui(() =>
                {
                    Assert.Contains(broken, Profile.aiDB.brokenModels);
                    Assert.Equal(Color.OrangeRed, Models(db).Rows[2].DefaultCellStyle.BackColor);
                    Assert.True(Find(db, "bResetBroken").Enabled);
                });
                RowMenu(db, 2, "Reset");
                App.Ui(() => Assert.DoesNotContain(broken, Profile.aiDB.brokenModels));

                // A model the program found broken while running is written to the file at once.
                ClickAndAnswer(db, "buttonSubmit", "OK");
                // SetModelAsBroken is called from outside the dialog after the save. Reopening the
                // dialog shows n - 1 rows because the Delete was saved, and the marked row is
                // colored from the file.
                App.Ui(() => Profile.SetModelAsBroken(broken));
                CloseDialogs();
                db = OpenAircraftDatabase();
                App.Ui(() =>
                {
                    Assert.Equal(n - 1, Models(db).Rows.Count);
                    Assert.Equal(Color.OrangeRed, RowOf(db, broken).DefaultCellStyle.BackColor);
                    ((Button)Find(db, "bResetBroken")).PerformClick();
                    Assert.Empty(Profile.aiDB.brokenModels);
                    Assert.Equal(n - 1, Models(db).Rows.Count);
                    Assert.NotEqual(Color.OrangeRed, RowOf(db, broken).DefaultCellStyle.BackColor);
                    Assert.False(Find(db, "bResetBroken").Enabled);
                });
                Assert.Empty(ReadDocumentsFile("BellaRia_Aircraft_DB_custom.xml").brokenModels);
            }
            finally { CloseDialogs(); }
        }

        /// <summary>
        /// OnClick is protected on Control, so it is invoked through reflection. One click on each
        /// check box must flip its profile flag against the values read before the click, and the
        /// finally block writes both values back.
        /// </summary>
        [Fact]
        public void TheTwoOptionsSetTheProfile()
        {
            var db = OpenAircraftDatabase();
            bool longNames = App.Ui(() => Profile.UseLongAirlineNames), flightInfo = App.Ui(() => Profile.AddFlightInfo);
            try
            {
                App.Ui(() =>
                {
                    foreach (var name in new[] { "cbLongNames", "cbFlightInfo" })
                        typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Find(db, name), new object[] { EventArgs.Empty });
                    Assert.Equal(!longNames, Profile.UseLongAirlineNames);
                    Assert.Equal(!flightInfo, Profile.AddFlightInfo);
                });
            }
            finally
            {
                CloseDialogs();
                App.Ui(() => { Profile.UseLongAirlineNames = longNames; Profile.AddFlightInfo = flightInfo; });
            }
        }

        /// <summary>
        /// Builds two aircraft folders under HOME: Both has aircraft.cfg and sim.cfg, SimOnly has
        /// only sim.cfg. The expected rows show that aircraft.cfg is used when both files exist (no
        /// "From Sim Cfg" row). Each [fltsim.N] section gives one row. A quoted title keeps its
        /// quotes while atc_airline loses them. Lines starting with "//" are skipped and trailing
        /// "//" comments are cut. A missing ui_type leaves "Last|". The [General] section adds no
        /// row.
        /// </summary>
        [Fact]
        public void ScanReadsEachFltsimSectionOfAircraftCfgOrElseSimCfgAndMergesRescansByTitle()
        {
            App.Start();
            string root = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "scan-rules");
            Directory.CreateDirectory(Path.Combine(root, "Airplanes", "Both"));
            Directory.CreateDirectory(Path.Combine(root, "Airplanes", "SimOnly"));
            File.WriteAllText(Path.Combine(root, "Airplanes", "Both", "aircraft.cfg"),
                "[fltsim.0]\r\ntitle=\"Quoted Title\"\r\ntexture=A\r\n//title=Commented Out\r\natc_airline=\"SWISS\"\r\nui_variation=Swiss\r\nui_type=A320\r\natc_parking_types=GATE\r\n\r\n" +
                "[fltsim.1]\r\ntitle=Last Section // a trailing comment\r\nui_variation=Last\r\n");
            File.WriteAllText(Path.Combine(root, "Airplanes", "Both", "sim.cfg"), "[fltsim.0]\r\ntitle=From Sim Cfg\r\n");
            File.WriteAllText(Path.Combine(root, "Airplanes", "SimOnly", "sim.cfg"), "[fltsim.0]\r\ntitle=Only Sim Cfg\r\natc_parking_types=RAMP\r\n[General]\r\ncategory=airplane\r\n");
            StartFromDefaultCustomSet();
            App.Ui(() => Profile.SimObjectsDir = root);
            var db = OpenAircraftDatabase();
            try
            {
                App.Ui(() =>
                {
                    ((Button)Find(db, "bOpenAddPanel")).PerformClick();
                    ((Button)Find(db, "buttonScan")).PerformClick();
                    // Rows are sorted by title so the check does not depend on the order in which
                    // folders are scanned.
                    Assert.Equal(new[] { new[] { "Both", "SWISS", "Swiss|A320", "\"Quoted Title\"", "", "", "GATE" }, new[] { "Both", "", "Last|", "Last Section", "", "", "" }, new[] { "SimOnly", "", "|", "Only Sim Cfg", "", "", "RAMP" } },
                        Models(db).Rows.Cast<DataGridViewRow>().Select(Row).OrderBy(r => r[3]).ToArray());
                    ((Button)Find(db, "buttonScan")).PerformClick();
                    // A second Scan of the same folders still gives 3 rows, since rescanned models
                    // merge by title instead of being added again.
                    Assert.Equal(3, Models(db).Rows.Count);
                });
            }
            finally { CloseDialogs(); }
        }

        [Fact]
        public void MapGuessesTheTypeFromFolderAndVariationAndTheAirlineFromVariationTitleAndCallsign()
        {
            App.Ui(() =>
            {
                // The mapping methods are called directly on a dialog that is never shown; the
                // using block disposes it afterwards.
                using (var db = new AircraftDatabase())
                {
                    // The type code is found from the folder name and the type part of the
                    // variation, here "737-800" giving B738.
                    Assert.Equal("B738", db.GetAcIcaoFromDatabase("AI Boeing 737-800", "Ryanair|737-800", "AI Boeing 737-800 Ryanair"));
                    Assert.Equal("A320", db.GetAcIcaoFromDatabase("AI Airbus A320", "easyJet|A320", "AI Airbus A320 easyJet"));
                    // With callsign EASY and variation "easyJet", the airline code resolves to
                    // EZY.
                    Assert.Equal("EZY", db.GetAirlineIcaoFromDatabase("AI Airbus A320", "EASY", "easyJet|A320", "AI Airbus A320 easyJet"));
                    // A callsign alone, with no variation or title to go by
                    Assert.Equal("BAW", db.GetAirlineIcaoFromDatabase("AI Airbus A320", "SPEEDBIRD", "", ""));
                    // A variation of three letters or fewer is passed over for the title.
                    Assert.Equal("DLH", db.GetAirlineIcaoFromDatabase("AI Boeing 737-800", "", "LH|737-800", "AI Boeing 737-800 Lufthansa"));
                }
            });
        }
    }
}
