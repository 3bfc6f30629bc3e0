/*
 * Drives the AI model database dialog through its transponder window. The test seeds two models
 * and two transponder assignments into the shared Definitions singleton on the UI thread, opens
 * the dialogs, moves one code to the other model through the aircraft changer, and deletes the
 * other code. Each step is checked three ways: in the grid, in the file at icao24DbFile, and
 * through GetModelForIcao24, the lookup a live aircraft uses. The second test checks how
 * AddIcao24Assignment merges codes that differ only in case and how it treats an empty code.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static BellaRia.Tests.ModelDialogs;

namespace BellaRia.Tests
{
    /// <summary>
    /// The models remembered per transponder code ("Transponder assignments" in the AI model
    /// database dialog), and how a live aircraft takes them.
    /// </summary>
    [Collection("program")]
    public class TransponderTests
    {
        /// <summary>
        /// Every test in the class reads and changes this one singleton, which the running program
        /// also uses.
        /// </summary>
        static Definitions Profile { get { return Definitions.Instance; } }

        [Fact]
        public void AnAssignmentGetsAnotherModelThroughAircraftChangerAndCanBeDeleted()
        {
            App.Ui(() =>
            {
                // Reading, clearing, adding and writing leave the database with exactly these two
                // models, which is why the changer grid later holds two rows.
                Profile.AiModelsType = Definitions.CUSTOM_MODELS;
                Profile.ReadAircraftDatabase();
                Profile.ClearDatabase();
                Profile.AddModelToDataBase("AI Airbus A320", "EASY", "easyJet|A320", "AI Airbus A320 easyJet", "A320", "EZY", "GATE");
                Profile.AddModelToDataBase("AI Boeing 737-800", "RYANAIR", "Ryanair|737-800", "AI Boeing 737-800 Ryanair", "B738;B737", "RYR", "GATE");
                Profile.WriteAircraftDatabase();
                // Starting from no assignments fixes the grid order asserted below: the two codes
                // appear in the order they are added.
                Profile.transponderDB.TransponderAssignments.Clear();
                Profile.AddIcao24Assignment("4b1805", "A320", "AI Airbus A320 easyJet");
                Profile.AddIcao24Assignment("3c6444", "A320", "AI Airbus A320 easyJet");
            });
            var db = OpenAircraftDatabase();
            try
            {
                var tp = Open(db, "bTransponderDb", "TransponderDatabase");
                var list = (DataGridView)App.Ui(() => Find(tp, "dgvAssignments"));
                App.Ui(() =>
                {
                    Assert.Equal(new[] { "4b1805", "3c6444" }, list.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
                    list.ClearSelection();
                    // Only the first row is selected, so the changer edits the 4b1805 assignment.
                    list.Rows[0].Selected = true;
                });
                var changer = Open(tp, "bChange", "AircraftChanger");
                App.Ui(() =>
                {
                    Assert.Equal("AI Airbus A320 easyJet", Find(changer, "tbCurrentModel").Text);
                    var models = (DataGridView)Find(changer, "dgvAirPlanes");
                    Assert.Equal(2, models.Rows.Count);
                    // The fourth column of the changer grid holds the model title.
                    var ryr = models.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[3].Value == "AI Boeing 737-800 Ryanair");
                    models.ClearSelection();
                    ryr.Selected = true;
                    ((Button)Find(changer, "buttonSubmit")).PerformClick();
                });
                Assert.True(App.WaitFor(() => !changer.Visible));
                // The list is filled again once the changer's modal loop has returned.
                Assert.True(App.WaitFor(() => (string)list.Rows[0].Cells[2].Value == "AI Boeing 737-800 Ryanair", 5000));
                // The type column takes the new model's whole type field, B738;B737, not just one
                // of its codes.
                App.Ui(() => Assert.Equal(new[] { "4b1805", "B738;B737", "AI Boeing 737-800 Ryanair" }, list.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value)));
                Assert.Contains("AI Boeing 737-800 Ryanair", File.ReadAllText(Profile.icao24DbFile));

                // A live aircraft with this transponder takes the stored model.
                var stored = App.Ui(() => Profile.GetModelForIcao24("4B1805"));
                // The lookup above asked for 4B1805 in upper case and still found the entry stored
                // as 4b1805.
                Assert.Equal("AI Boeing 737-800 Ryanair", stored.title);

                App.Ui(() =>
                {
                    list.ClearSelection();
                    list.Rows[1].Selected = true;
                    ((Button)Find(tp, "bDelete")).PerformClick();
                    // The grid is refilled inside the click, so no wait is needed before this
                    // check.
                    Assert.Equal(new[] { "4b1805" }, list.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
                });
                Assert.DoesNotContain("3c6444", File.ReadAllText(Profile.icao24DbFile));
                Assert.Null(App.Ui(() => Profile.GetModelForIcao24("3c6444")));
                Close(tp, "bClose");
            }
            finally { CloseDialogs(); }
        }

        [Fact]
        public void AnAssignmentIsKeptOncePerTransponderCodeWhateverItsCase()
        {
            App.Ui(() =>
            {
                Profile.transponderDB.TransponderAssignments.Clear();
                Profile.AddIcao24Assignment("4b1805", "A320", "AI Airbus A320 easyJet");
                Profile.AddIcao24Assignment("4B1805", "B738", "AI Boeing 737-800 Ryanair");
                Profile.AddIcao24Assignment("", "B738", "AI Boeing 737-800 Ryanair");
                var only = Assert.Single(Profile.transponderDB.TransponderAssignments);
                // The second add replaced the type and title in place but kept the code as first
                // written, and the empty code was not stored.
                Assert.Equal(new[] { "4b1805", "B738", "AI Boeing 737-800 Ryanair" }, new[] { only.icao24, only.typeIcao, only.title });
                Assert.Null(Profile.GetModelForIcao24("4b1806"));
            });
        }
    }
}
