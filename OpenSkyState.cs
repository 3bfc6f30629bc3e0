using System;
using System.Runtime.Serialization;

namespace BellaRia
{
    /** all values in metric units, if not stated otherwise
     * Sample
[
	{
		"icao24": "406aa0",
		"callsign": "BAW9     ",
		"origin_country": "United Kingdom",
		"time_position": 1612724056,
		"last_contact": 1612724057,
		"longitude": 21.1591,
		"latitude": 61.3834,
		"baro_altitude": 7924.08,
		"on_ground": false,
		"velocity": 245.01,
		"true_track": 285.32,
		"vertical_rate": 17.79,
		"sensors": null,
		"geo_altitude": 7696.26,
		"squawk": null,
		"spi": false,
		"position_source": 0
	},
	{
		"icao24": "400a4a",
		"callsign": "BAW11    ",
		"origin_country": "United Kingdom",
		"time_position": 1612724056,
		"last_contact": 1612724056,
		"longitude": 29.5857,
		"latitude": 63.5531,
		"baro_altitude": 11582.4,
		"on_ground": false,
		"velocity": 218.16,
		"true_track": 270.07,
		"vertical_rate": 17.46,
		"sensors": null,
		"geo_altitude": 11346.12,
		"squawk": null,
		"spi": false,
		"position_source": 0
	}
]


     * */
    public class OpenSkyState
    {
        /// <summary>
        /// Fields start at their defaults, so a null entry in the feed reads as 0, false or null.
        /// </summary>
        public string icao24;
        public string callsign;
        public string origin_country;
        public int time_position;
        public int last_contact;
        public decimal longitude;
        public decimal latitude;
        public decimal baro_altitude;
        public Boolean on_ground;
        public decimal velocity;
        /// <summary>
        /// Heading source for the simulated aircraft.
        /// </summary>
        public decimal true_track; // true track in decimal degrees clockwise from north (north=0)
        public decimal vertical_rate; // in m/s
        public Int32[] sensors;
        public decimal geo_altitude;
        public String squawk;
        public Boolean spi;
        public Int32 position_source;

        /// <summary>
        /// Builds a state from one row of OpenSky's "states" array, where each value is known only
        /// by its position in the row.
        /// </summary>
        public OpenSkyState(object raw)
        {
            if (raw != null)
            {
                // The row must be an array of at least 17 entries; a shorter one throws an index
                // error.
                object[] states = (object[])raw;
                if (states[0] != null) icao24 = (string)states[0];
                if (states[1] != null) callsign = (string)states[1];
                if (states[2] != null) origin_country = (String)states[2];
                // The direct casts need the deserializer to have produced exactly these types; any
                // other boxed type throws an InvalidCastException.
                if (states[3] != null) time_position = (Int32)states[3];
                if (states[4] != null) last_contact = (Int32)states[4];
                // Convert.ToDecimal accepts any numeric type the deserializer gives for a number.
                if (states[5] != null) longitude = Convert.ToDecimal(states[5]);
                if (states[6] != null) latitude = Convert.ToDecimal(states[6]);
                if (states[7] != null) baro_altitude = Convert.ToDecimal(states[7]);
                if (states[8] != null) on_ground = (Boolean)states[8];
                if (states[9] != null) velocity = Convert.ToDecimal(states[9]);
                if (states[10] != null) true_track = Convert.ToDecimal(states[10]);
                if (states[11] != null) vertical_rate = Convert.ToDecimal(states[11]);
                if (states[12] != null) sensors = Array.ConvertAll((object[])states[12], s => Convert.ToInt32(s));
                if (states[13] != null) geo_altitude = Convert.ToDecimal(states[13]);
                if (states[14] != null) squawk = (String)states[14];
                if (states[15] != null) spi = (Boolean)states[15];
                if (states[16] != null) position_source = (Int32)states[16];
            }
        }
    }

    /// <summary>
    /// The reply holds the states as arrays of mixed types, so they are first read as raw objects
    /// and then turned into typed states.
    /// </summary>
    [DataContract]
    public class OpenSkyStatesResponse
    {
        [DataMember(Name = "time")]
        public Int32 time;
        [DataMember(Name = "states")]
        public object[] statesRaw;
        public System.Collections.Generic.List<OpenSkyState> states;

        /// <summary>
        /// Must run after deserialization and before states is read, which stays null until then; a
        /// null statesRaw gives an empty list.
        /// </summary>
        public void CompileStates()
        {
            states = new System.Collections.Generic.List<OpenSkyState>();
            if (statesRaw != null)
                foreach (object o in statesRaw)
                    states.Add(new OpenSkyState(o));
        }
    }
}
