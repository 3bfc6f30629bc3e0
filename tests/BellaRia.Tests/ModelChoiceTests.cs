/*
 * Checks which model a live aircraft gets and whether the model, transponder and offline databases
 * read back what was written to XML. Live builds an AiAircraft from a callsign, type, speed and
 * waypoint altitude, takes the airline from the callsign, and lets GetModelFromDatabase set its
 * title, default-model flag, range and displayed type. Models replaces the custom model database
 * with three known entries: two B738 liveries and one A320. Each test does all of its profile work
 * inside App.Ui, and the settings it changes are restored in finally or at its end.
 */
using System.Collections.Generic;
using System.Linq;
using BellaRia.OfflineTraffic;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// The model a live aircraft gets from the model database, and the three model databases'
    /// XML files.
    /// </summary>
    [Collection("program")]
    public class ModelChoiceTests
    {
        /// <summary>
        /// The shared singleton, so its changes outlast the test unless they are undone.
        /// </summary>
        static Definitions Profile { get { return Definitions.Instance; } }

        static AiAircraft Live(string callsign, string type, double knots = 250, double waypointFeet = 9000)
        {
            // Every aircraft gets the same icao24 and starts at 47.5, 8.5, with the given speed
            // and altitude on its location.
            var ai = new AiAircraft(callsign, "4b1a2c", 0, null, new GeoLocation(47.5, 8.5, waypointFeet) { GroundSpeed = knots });
            ai.displayedType = type;
            ai.airline = Profile.GetAirlineForFlight(callsign);
            ai.nextWaypoint.Altitude = waypointFeet;
            // Fills in the title, default-model flag, range and displayed type. For a type that is
            // not known anywhere, it falls back on speed and height.
            Profile.GetModelFromDatabase(ai);
            return ai;
        }

        static void Models()
        {
            // Set first, so ReadAircraftDatabase and ClearDatabase act on the custom model
            // database.
            Profile.AiModelsType = Definitions.CUSTOM_MODELS;
            Profile.ReadAircraftDatabase();
            Profile.ClearDatabase();
            // A new empty list, so broken entries left by another test cannot exclude any of the
            // three models.
            Profile.aiDB.brokenModels = new List<string>();
            Profile.AddModelToDataBase("AI Boeing 737-800", "RYANAIR", "Ryanair", "AI Boeing 737-800 Ryanair", "B738", "RYR", "GATE");
            Profile.AddModelToDataBase("AI Boeing 737-800", "LUFTHANSA", "Lufthansa", "AI Boeing 737-800 Lufthansa", "B738", "DLH", "GATE");
            Profile.AddModelToDataBase("AI Airbus A320", "EASY", "easyJet", "AI Airbus A320 easyJet", "A320", "EZY", "GATE");
        }

        [Fact]
        public void ALiveAircraftTakesTheModelOfItsTypeAndAirlineThenAFillInThenADefaultModel()
        {
            // Saved so that finally can restore it, whatever the test changed.
            bool fillIn = App.Ui(() => Profile.AllowArtificialAi);
            try
            {
                App.Ui(() =>
                {
                    Models();
                    var ryr = Live("RYR4711", "B738");
                    Assert.Equal("AI Boeing 737-800 Ryanair", ryr.title);
                    Assert.False(ryr.isDefaultModel);
                    Assert.Equal(1450, ryr.range);

                    // Broken: another airline's model of the type fills in.
                    Profile.aiDB.brokenModels.Add("AI Boeing 737-800 Ryanair");
                    // With the Ryanair livery marked broken, the only other B738, Lufthansa's, is
                    // chosen.
                    Assert.Equal("AI Boeing 737-800 Lufthansa", Live("RYR4711", "B738").title);
                    // Unknown airline: any model of the type.
                    Assert.Equal("AI Airbus A320 easyJet", Live("N123AB", "A320").title);

                    // With fill-ins off, the broken Ryanair livery leads to the default airliner
                    // and not to Lufthansa.
                    Profile.AllowArtificialAi = false;
                    var def = Live("RYR4711", "B738");
                    Assert.True(def.isDefaultModel);
                    Assert.Equal(Profile.DefaultAirliner, def.title);
                    // A type that neither the database nor the default table knows: by speed and height.
                    var slow = Live("N123AB", "ZZZZ", 100, 3000);
                    Assert.Equal(Profile.DefaultGA, slow.title);
                    Assert.Equal("DEF", slow.displayedType);
                });
            }
            finally { App.Ui(() => { Profile.AllowArtificialAi = fillIn; Profile.aiDB.brokenModels.Clear(); }); }
        }

        [Fact]
        public void TheThreeModelDatabasesReadBackWhatWasWritten()
        {
            App.Ui(() =>
            {
                Models();
                // The same model name again, now with "A320;A319". It must read back as one model
                // with two type mappings, and the count of 3 below rules out a duplicate.
                Profile.AddModelToDataBase("AI Airbus A320", "EASY", "easyJet", "AI Airbus A320 easyJet", "A320;A319", "EZY", "GATE");
                Profile.aiDB.brokenModels.Add("AI Airbus A320 easyJet");
                Profile.WriteAircraftDatabase();
                // Cleared, so that exactly one assignment is read back.
                Profile.transponderDB.TransponderAssignments.Clear();
                Profile.AddIcao24Assignment("4b1805", "B738", "AI Boeing 737-800 Ryanair");
                Profile.offlineDB.helicopters.Add(new OfflineModel("AI Eurocopter EC135 ADAC", "EC35", "LS", true));
                Profile.offlineDB.virtualHelipads.Add(new VirtualHelipad { icao = "LSZX", latitude = 47.4, longitude = 8.6, altitude = 1400, headingDegrees = 90, isMilitary = true, showPadObject = true });
                Profile.WriteXML();
                // Counted after the additions, so the read-back must keep both new entries.
                int helis = Profile.offlineDB.helicopters.Count, pads = Profile.offlineDB.virtualHelipads.Count;

                // Nulling all three databases makes the reads rebuild them from the files just
                // written.
                Profile.aiDB = null;
                Profile.transponderDB = null;
                Profile.offlineDB = null;
                Profile.ReadAircraftDatabase();
                Profile.ReadXML();

                var a320 = Profile.aiDB.models.Single(m => m.modelName == "AI Airbus A320 easyJet");
                Assert.Equal(new[] { "AI Airbus A320", "EASY", "easyJet", "EZY", "GATE" }, new[] { a320.folderName, a320.atcAirline, a320.uiVariation, a320.airlineMapping, a320.atcParkingTypes });
                Assert.Equal(new[] { "A320", "A319" }, a320.typeMappings);
                Assert.Equal(new[] { "AI Airbus A320 easyJet" }, Profile.aiDB.brokenModels);
                Assert.Equal(3, Profile.aiDB.models.Count);
                var tp = Assert.Single(Profile.transponderDB.TransponderAssignments);
                Assert.Equal(new[] { "4b1805", "B738", "AI Boeing 737-800 Ryanair" }, new[] { tp.icao24, tp.typeIcao, tp.title });
                Assert.Equal(helis, Profile.offlineDB.helicopters.Count);
                var heli = Profile.offlineDB.helicopters.Last();
                Assert.Equal(new object[] { "AI Eurocopter EC135 ADAC", "EC35", "LS", true }, new object[] { heli.title, heli.icaoCode, heli.icaoPreference, heli.isMilitary });
                Assert.Equal(pads, Profile.offlineDB.virtualHelipads.Count);
                var pad = Profile.offlineDB.virtualHelipads.Last();
                // The literals 1400.0 and 90.0 are doubles, because the boxed values in object
                // arrays are compared with their types, and int 1400 would not equal double 1400.
                Assert.Equal(new object[] { "LSZX", 47.4, 8.6, 1400.0, 90.0, true, true }, new object[] { pad.icao, pad.latitude, pad.longitude, pad.altitude, pad.headingDegrees, pad.isMilitary, pad.showPadObject });

                // Fewer than two stored helipads count as none: the three built-in pads come back.
                Profile.offlineDB.virtualHelipads.RemoveRange(1, Profile.offlineDB.virtualHelipads.Count - 1);
                Profile.WriteXML();
                Profile.offlineDB = null;
                Profile.ReadXML();
                // The three built-in pads are returned in this order.
                Assert.Equal(new[] { "EHTP", "NS01", "NS02" }, Profile.offlineDB.virtualHelipads.Select(p => p.icao));

                // Removes the added helicopter and writes the file again, leaving the helicopter
                // list as it was before the test.
                Profile.offlineDB.helicopters.RemoveAt(Profile.offlineDB.helicopters.Count - 1);
                Profile.WriteXML();
            });
        }
    }
}
