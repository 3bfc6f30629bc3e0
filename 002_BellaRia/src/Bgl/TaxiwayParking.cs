/*
 * Holds one decoded parking spot with its raw code fields and turns the gate type and gate name
 * codes into text labels.
 */
using System;
using System.Collections.Generic;

namespace BellaRia.Bgl
{
    public class TaxiwayParking
    {
        public int index;
        public int gateNameCode;
        public int gateNumber;
        public int gateTypeCode;
        public double latitude;
        public double longitude;
        public double heading;
        public double radius;
        public double teeOffset_1;  // left front
        public double teeOffset_2;  // left back
        public double teeOffset_3;  // right back
        public double teeOffset_4;  // right front
        /// <summary>
        /// Airline codes appended by ParkingSubSection after construction; empty when the entry
        /// lists none.
        /// </summary>
        public List<String> icaoCodes = new List<string>();

        /// <summary>
        /// Arguments arrive in a different order from the fields: index first, and latitude before
        /// longitude.
        /// </summary>
        public TaxiwayParking(int index, int gateNameCode, int gateNumber, int gateTypeCode, double latitude, double longitude, double heading, double radius, double teeOffset_1, double teeOffset_2, double teeOffset_3, double teeOffset_4)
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

        /// <summary>
        /// Maps type codes 2 to 13 to labels; 1, 0 and any other value fall back to RAMP_GA.
        /// </summary>
        public string GateType
        {
            get
            {
                switch (this.gateTypeCode)
                {
                    case  2: return "RAMP_GA_SMALL";
                    case  3: return "RAMP_GA_MEDIUM";
                    case  4: return "RAMP_GA_LARGE";
                    case  5: return "RAMP_CARGO";
                    case  6: return "RAMP_MIL_CARGO";
                    case  7: return "RAMP_MIL_COMBAT";
                    case  8: return "GATE_SMALL";
                    case  9: return "GATE_MEDIUM";
                    case 10: return "GATE_HEAVY";
                    case 11: return "DOCK_GA";
                    case 12: return "FUEL";
                    case 13: return "VEHICLES";
                    default: return "RAMP_GA"; // 1
                }
            }
        }

        /// <summary>
        /// Codes 1 to 11 give a fixed prefix followed by the gate number; 0 gives an empty name
        /// whatever the number.
        /// </summary>
        public string GateName
        {
            get
            {
                switch (this.gateNameCode)
                {
                    case 0: return "";
                    case 1: return "PARKING " + this.gateNumber;
                    case 2: return "N_PARKING " + this.gateNumber;
                    case 3: return "NE_PARKING " + this.gateNumber;
                    case 4: return "E_PARKING " + this.gateNumber;
                    case 5: return "SE_PARKING " + this.gateNumber;
                    case 6: return "S_PARKING " + this.gateNumber;
                    case 7: return "SW_PARKING " + this.gateNumber;
                    case 8: return "W_PARKING " + this.gateNumber;
                    case 9: return "NW_PARKING " + this.gateNumber;
                    case 10: return "GATE " + this.gateNumber;
                    case 11: return "DOCK " + this.gateNumber;
                    // Codes from 12 up give a letter starting at A: code 14 with gate number 3
                    // gives "GATE_C 3".
                    default: return "GATE_" + ((char)((int)'A' + this.gateNameCode - 12)) + " " + this.gateNumber;
                }
            }
        }
    }
}
