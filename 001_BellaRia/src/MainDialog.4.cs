/*
 * Drives AI aircraft and the user view through SimConnect client events, and wires a few form
 * controls to profile settings and helper dialogs. Holding and releasing an AI aircraft share its
 * saved traffic state. Freezing is tracked by a per-aircraft flag that picks the value sent with
 * each freeze event. Free chaser request IDs are found by scanning the offline traffic list for
 * the lowest unused value. The remaining helpers clamp, encode and reshape integer rates.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using Microsoft.FlightSimulator.SimConnect;

namespace BellaRia
{
    public partial class MainDialog : Form
    {

        private void HoldShortAi(AiAircraft aiac,TRAFFICSTATE state)
        {
            // The current state is saved so ContinueTaxiAi can restore it later; calling
            // HoldShortAi twice without a continue in between overwrites the saved state with the
            // hold state.
            aiac.previousTrafficState = aiac.trafficState;
            aiac.trafficState = state;
            // ContinueTaxiAi sends this same event with the same data, so a hold and its continue
            // must come in pairs to undo each other.
            simconnect.TransmitClientEvent(aiac.objectId, EVENTS.FREEZE_LAT_LON_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, 0);
        }

        private void ContinueTaxiAi(AiAircraft aiac)
        {
            aiac.trafficState = aiac.previousTrafficState;
            simconnect.TransmitClientEvent(aiac.objectId, EVENTS.FREEZE_LAT_LON_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, 0);
        }

        private void cbStaticAc_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                BellaRia.Helpers.ParkingSourceChoice parkingsourcechoice = new BellaRia.Helpers.ParkingSourceChoice();
                parkingsourcechoice.StartPosition = FormStartPosition.CenterParent;
                parkingsourcechoice.ShowDialog(this);
            }
        }


        /// <summary>
        /// Sends one pan event per tick. Directions 0 and 2 pan left, 1 and 3 pan right, and any
        /// other value sends nothing.
        /// </summary>
        private void panTimer_Tick(object sender, EventArgs e)
        {
            switch (panViewDirection)
            {
                default:
                    break;
                case 0:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_LEFT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, 0);
                    break;
                case 1:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_RIGHT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, 0);
                    break;
                case 2:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_LEFT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, 0);
                    break;
                case 3:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_RIGHT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, 0);
                    break;
            }


        }

       


        public void ToggleFreeze(AiAircraft aic, bool latlon, bool alt, bool att)
        {

            // The flag alone picks the direction, with data 0 to release and 1 to freeze. It flips
            // even when no axis flag is set, so it can disagree with the aircraft's real state.
            if (aic.isFrozen == true)
            {
                aic.isFrozen = false;
                if (latlon)
                    simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.SIMCONNECT_EVENT_FLAG_GROUPID_IS_PRIORITY);
                if (alt)
                    simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ALTITUDE_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.SIMCONNECT_EVENT_FLAG_GROUPID_IS_PRIORITY);
                if (att)
                    simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ATTITUDE_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.SIMCONNECT_EVENT_FLAG_GROUPID_IS_PRIORITY);
            }
            else
            {
                aic.isFrozen = true;
                if (latlon)
                    simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.SIMCONNECT_EVENT_FLAG_GROUPID_IS_PRIORITY);
                if (alt)
                    simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ALTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.SIMCONNECT_EVENT_FLAG_GROUPID_IS_PRIORITY);
                if (att)
                    simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ATTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.SIMCONNECT_EVENT_FLAG_GROUPID_IS_PRIORITY);
            }




        }

        private void cbHeliMil_Click(object sender, EventArgs e)
        {
            profile.AddOfflineTraffic = cbHeliMil.Checked;
        }

        

        private void nudMilCount_ValueChanged(object sender, EventArgs e)
        {
            // The control's decimal value is stored in the profile as a double.
            profile.OfflineTrafficPercent = Convert.ToDouble(nudMilCount.Value);
        }

        public DATA_REQUESTS GetFreeAiChaserCreateRequest()
        {
            DATA_REQUESTS BASE = DATA_REQUESTS.CREATE_AI_CHASER_BASE;
            // This is a linear search from the base ID up to 8499 inclusive. Each candidate is
            // checked against every offline aircraft, so it returns the lowest ID no aircraft
            // holds, or NO_REQUEST when all are taken.
            for (int i = 0; (int)(BASE + i) <= 8499; i++)
            {
                bool isFound = false;
                foreach (AiAircraft aic in aiHandler.offlineTraffic)
                {
                    if (aic.chaserCreateRequest == BASE + i)
                    {
                        isFound = true;
                        break;
                    }

                }
                if (!isFound) return BASE + i;
            }
            return DATA_REQUESTS.NO_REQUEST;
        }

        public DATA_REQUESTS GetFreeAiChaserLoopRequest()
        {
            DATA_REQUESTS BASE = DATA_REQUESTS.AI_CHASER_LOOP_BASE;
            // This search works like the create-request one, with an upper bound of 7999 inclusive
            // for loop request IDs.
            for (int i = 0; (int)(BASE + i) <= 7999; i++)
            {
                bool isFound = false;
                foreach (AiAircraft aic in aiHandler.offlineTraffic)
                {
                    if (aic.chaserLoopRequest == BASE + i)
                    {
                        isFound = true;
                        break;
                    }

                }
                if (!isFound) return BASE + i;
            }
            return DATA_REQUESTS.NO_REQUEST;
        }

        private uint EncodeInt(int val)
        {
            // The input is clamped to ±16383 first, so 20000 is encoded as 16383.
            if (val > 16383)
                val = 16383;
            if (val < -16383)
                val = -16383;

            if (val >= 0)
                return Convert.ToUInt32(val);
            else
                return Convert.ToUInt32(4294967295 + val);

        }

        /// <summary>
        /// When the two rates have opposite signs, rate2 is scaled by the reciprocal of their
        /// distance. For example, rate1 = -2 and rate2 = 8 give a ratio of 0.1 and return 1. When
        /// the signs match, or either rate is zero, rate2 comes back unchanged.
        /// </summary>
        private int DampenRate(int rate1, int rate2)
        {
            if (rate1 < 0 && rate2 > 0)
            {
                double ratio = 1d / (rate2 - rate1);
                if (ratio > 1) ratio = 0.15;
                return Convert.ToInt32(rate2 * ratio);
            }
            if (rate1 > 0 && rate2 < 0)
            {
                double ratio = 1d / (rate1 - rate2);
                if (ratio > 1) ratio = 0.15;
                return Convert.ToInt32(rate2 * ratio);
            }
            else return rate2;
        }

        /// <summary>
        /// Only the part above 10000 is scaled by 0.2. For example, 15000 becomes 10000 + 5000 ×
        /// 0.2 = 11000, while values at or below 10000 pass through.
        /// </summary>
        private int LinearizeRate(int rate)
        {
            if (rate > 10000)
            {
                double newrate = rate - 10000;
                newrate = 10000 + (newrate * 0.2);
                return Convert.ToInt32(newrate);
            }
            else return rate;
        }

        private void cbHeliMil_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Right-clicking opens the percentages dialog modally, centred on this form; a
                // left click is handled by cbHeliMil_Click instead.
                BellaRia.OfflineTraffic.OfflineTrafficPercentages percentages = new OfflineTraffic.OfflineTrafficPercentages();
                percentages.StartPosition = FormStartPosition.CenterParent;
                percentages.ShowDialog(this);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The designer's components container is disposed only on an explicit dispose, not
            // from the finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
