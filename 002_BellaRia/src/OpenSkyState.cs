/*
 * Decodes one OpenSky state vector, delivered as a positional JSON array, into named fields. The
 * constructor reads the fixed indices 0 to 16, so the array needs at least 17 entries. Null
 * entries are skipped and leave the field at its default of null, 0 or false, which OpenSkyClient
 * relies on when it tests coordinates against zero.
 */
using System;
using System.Runtime.Serialization.Json;

namespace BellaRia
{
  public class OpenSkyState
  {
    public string icao24;
    public string callsign;
    public string origin_country;
    public int time_position;
    public int last_contact;
    public decimal longitude;
    public decimal latitude;
    public decimal baro_altitude;
    public bool on_ground;
    public decimal velocity;
    public decimal true_track;
    public decimal vertical_rate;
    public int[] sensors;
    public decimal geo_altitude;
    public string squawk;
    public bool spi;
    public int position_source;

    public OpenSkyState(object raw)
    {
      // A null raw value yields an object with every field at its default.
      if (raw != null) {
        object[] rawState = (object[])raw;
        if (rawState[0] != null)
          icao24 = (string)rawState[0];
        if (rawState[1] != null)
          callsign = (string)rawState[1];
        if (rawState[2] != null)
          origin_country = (string)rawState[2];
        if (rawState[3] != null)
          time_position = (int)rawState[3];
        if (rawState[4] != null)
          last_contact = (int)rawState[4];
        // Numeric values go through Convert.ToDecimal, which accepts whichever boxed numeric type
        // the deserializer produced.
        if (rawState[5] != null)
          longitude = Convert.ToDecimal(rawState[5]);
        if (rawState[6] != null)
          latitude = Convert.ToDecimal(rawState[6]);
        if (rawState[7] != null)
          baro_altitude = Convert.ToDecimal(rawState[7]);
        if (rawState[8] != null)
          on_ground = (bool)rawState[8];
        if (rawState[9] != null)
          velocity = Convert.ToDecimal(rawState[9]);
        if (rawState[10] != null)
          true_track = Convert.ToDecimal(rawState[10]);
        if (rawState[11] != null)
          vertical_rate = Convert.ToDecimal(rawState[11]);
        // Sensor ids arrive as a nested array and are converted element by element, e.g. a nested
        // array holding 1 and 2 of any numeric type becomes int[] {1, 2}.
        if (rawState[12] != null)
          sensors = Array.ConvertAll((object[])rawState[12], s => Convert.ToInt32(s));
        if (rawState[13] != null)
          geo_altitude = Convert.ToDecimal(rawState[13]);
        if (rawState[14] != null)
          squawk = (string)rawState[14];
        if (rawState[15] != null)
          spi = (bool)rawState[15];
        if (rawState[16] != null)
          position_source = (int)rawState[16];
      }
    }
  }
}
