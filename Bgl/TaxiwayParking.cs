/*
 * Holds one decoded parking spot from a ParkingSubSection and turns its numeric codes into the
 * names used in the format.
 */
using System.Collections.Generic;

namespace BellaRia.Bgl
{
    public class TaxiwayParking
    {
        /// <summary>
        /// Position of this spot within its parking record, counted from the parkingIndex the
        /// record was given.
        /// </summary>
        public int index;
        public int gateNameCode;
        public int gateNumber;
        public int gateTypeCode;
        public double latitude;
        public double longitude;
        public double heading;
        public double radius;
        public double teeOffset_1;
        public double teeOffset_2;
        public double teeOffset_3;
        public double teeOffset_4;

        public List<string> icaoCodes = new List<string>();

        public TaxiwayParking(int index, int gateNameCode, int gateNumber, int gateTypeCode, double latitude, double longitude, double heading, double radius,
            double teeOffset_1, double teeOffset_2, double teeOffset_3, double teeOffset_4)
        {
            this.gateNameCode = gateNameCode;
            this.gateNumber = gateNumber;
            this.gateTypeCode = gateTypeCode;
            this.latitude = latitude;
            this.longitude = longitude;
            this.heading = heading;
            this.radius = radius;
            this.index = index;
            this.teeOffset_1 = teeOffset_1;
            this.teeOffset_2 = teeOffset_2;
            this.teeOffset_3 = teeOffset_3;
            this.teeOffset_4 = teeOffset_4;
        }

        // thresholds from library.fsdeveloper.com/docs/Section_Airport_v3.0/Airport_Record_v3.0_spec.pdf
        public string GateType
        {
            get
            {
                // gateTypeCode holds 4 bits, 0 to 15; codes 0, 1, 14 and 15 fall through to
                // "RAMP_GA".
                switch (gateTypeCode)
                {
                    case 2: return "RAMP_GA_SMALL";
                    case 3: return "RAMP_GA_MEDIUM";
                    case 4: return "RAMP_GA_LARGE";
                    case 5: return "RAMP_CARGO";
                    case 6: return "RAMP_MIL_CARGO";
                    case 7: return "RAMP_MIL_COMBAT";
                    case 8: return "GATE_SMALL";
                    case 9: return "GATE_MEDIUM";
                    case 10: return "GATE_HEAVY";
                    case 11: return "DOCK_GA";
                    case 12: return "FUEL";
                    case 13: return "VEHICLES";
                    default: return "RAMP_GA";
                }
            }
        }

        // names from www.fsdeveloper.com/wiki/index.php?title=BGL_file_format#Wtaxiway_parking
        public string GateName
        {
            get
            {
                // Codes 1 to 11 give a fixed prefix plus the number, for example code 10 with
                // number 5 gives "GATE 5"; code 0 gives an empty name with no number.
                switch (gateNameCode)
                {
                    case 0: return "";
                    case 1: return "PARKING " + gateNumber;
                    case 2: return "N_PARKING " + gateNumber;
                    case 3: return "NE_PARKING " + gateNumber;
                    case 4: return "E_PARKING " + gateNumber;
                    case 5: return "SE_PARKING " + gateNumber;
                    case 6: return "S_PARKING " + gateNumber;
                    case 7: return "SW_PARKING " + gateNumber;
                    case 8: return "W_PARKING " + gateNumber;
                    case 9: return "NW_PARKING " + gateNumber;
                    case 10: return "GATE " + gateNumber;
                    case 11: return "DOCK " + gateNumber;
                    // Codes from 12 up become letters: 12 gives "GATE_A 5" and 13 gives "GATE_B
                    // 5".
                    default: return "GATE_" + ((char)(65 - 12 + gateNameCode)) + " " + gateNumber;
                }
            }
        }
    }
}
