using System;

namespace BellaRia.OfflineTraffic
{
    /// <summary>
    /// A sim model title used for offline traffic. The grid in HeliMilitaryManager binds to these
    /// properties and labels its columns by position, so keep their order and add no others.
    /// </summary>
    public class OfflineModel
    {
        public string title { get; set; }

        public string icaoCode { get; set; }

        public string icaoPreference { get; set; }      // airport ICAO prefix, empty = any airport

        public bool isMilitary { get; set; }

        public OfflineModel()
        {
        }

        public OfflineModel(string title, string icaoCode, bool isMilitary)
        {
            this.title = title;
            this.icaoCode = icaoCode;
            this.icaoPreference = "";
            this.isMilitary = isMilitary;
        }

        public OfflineModel(string title, string icaoCode, string icaoPreference, bool isMilitary)
        {
            this.title = title;
            this.icaoCode = icaoCode;
            this.icaoPreference = icaoPreference;
            this.isMilitary = isMilitary;
        }
    }
}
