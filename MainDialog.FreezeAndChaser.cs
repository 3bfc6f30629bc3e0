using System;
using System.Windows.Forms;
using LockheedMartin.Prepar3D.SimConnect;
using BellaRia.Helpers;
using System.Collections.Concurrent;
using System.Runtime.Serialization.Json;
using System.Media;
using System.Data.SQLite;
using BellaRia.OfflineTraffic;

namespace BellaRia
{
    public partial class MainDialog : Form
    {
        private void cbAutoConnect_Click(object sender, EventArgs e)
        {
            profile.Autostart = cbAutoConnect.Checked;
        }

        private void HoldShortAi(AiAircraft aiac, TRAFFICSTATE state)
        {
            // The current state is saved first so ContinueTaxiAi can restore it. Holding twice in
            // a row would overwrite the saved state with the hold state.
            aiac.previousTrafficState = aiac.trafficState;
            aiac.trafficState = state;
            // This is a toggle event, so hold and continue must stay paired; an unpaired call
            // leaves the freeze inverted.
            simconnect.TransmitClientEvent(aiac.objectId, EVENTS.FREEZE_LAT_LON_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.DEFAULT);
        }

        private void ContinueTaxiAi(AiAircraft aiac)
        {
            aiac.trafficState = aiac.previousTrafficState;
            simconnect.TransmitClientEvent(aiac.objectId, EVENTS.FREEZE_LAT_LON_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.DEFAULT);
        }

        private void cbStaticAc_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                ParkingSourceChoice parkingSourceChoice = new ParkingSourceChoice();
                parkingSourceChoice.StartPosition = FormStartPosition.CenterParent;
                parkingSourceChoice.ShowDialog(this);
            }
        }

        private void panTimer_Tick(object sender, EventArgs e)
        {
            switch (panViewDirection)
            {
                // Start and stop send the same event, because each PAN event toggles the pan on or
                // off.
                case 0: // keep panning left
                    this.simconnect.TransmitClientEvent((uint)SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_LEFT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    break;
                case 1: // keep panning right
                    this.simconnect.TransmitClientEvent((uint)SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_RIGHT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    break;
                case 2: // stop panning left
                    this.simconnect.TransmitClientEvent((uint)SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_LEFT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    break;
                case 3: // stop panning right
                    this.simconnect.TransmitClientEvent((uint)SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_RIGHT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    break;
            }
        }

        public void ToggleFreeze(AiAircraft aic, bool latlon, bool alt, bool att)
        {
            // isFrozen is flipped before sending. The flags chosen on unfreeze must match those
            // used on freeze, or some axes stay frozen.
            if (aic.isFrozen == true)
            {
                aic.isFrozen = false;
                if (latlon == true) simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                if (alt == true) simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ALTITUDE_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                if (att == true) simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ATTITUDE_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
            else
            {                
                aic.isFrozen = true;
                if (latlon == true) simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                if (alt == true) simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ALTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                if (att == true) simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ATTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
        }

        private void cbHeliMil_Click(object sender, EventArgs e)
        {
            profile.AddOfflineTraffic = cbHeliMil.Checked;
        }

        private void nudMilCount_ValueChanged(object sender, EventArgs e)
        {
            // The percent value is taken straight from the numeric field; its range is set by the
            // control's bounds.
            profile.OfflineTrafficPercent = Convert.ToDouble(nudMilCount.Value);
        }

        // we have a pool of 100 AI slots for chase planes - return next free one
        public MainDialog.DATA_REQUESTS GetFreeAiChaserCreateRequest()
        {
            MainDialog.DATA_REQUESTS stepsize = MainDialog.DATA_REQUESTS.CREATE_AI_CHASER_BASE;

            // Slots run from the base value up to 8499 inclusive; a slot is free when no aircraft
            // in offlineTraffic holds it as its create request. Returns NO_REQUEST when every slot
            // is taken.
            for (int i = 0; (int)stepsize + i <= 8499; i++)
            {
                bool used = false;
                foreach (AiAircraft aic in aiHandler.offlineTraffic)
                {
                    if (aic.chaserCreateRequest == (stepsize + i))
                    {
                        used = true;
                        break;
                    }
                }
                if (used == false) return (stepsize + i);
            }
            return DATA_REQUESTS.NO_REQUEST;
        }

        // we have a pool of 100 AI slots for chase planes' in-loop-AI requests - return next free one
        public MainDialog.DATA_REQUESTS GetFreeAiChaserLoopRequest()
        {
            MainDialog.DATA_REQUESTS stepsize = MainDialog.DATA_REQUESTS.AI_CHASER_LOOP_BASE;

            // Same scan as the create pool, bounded at 7999 inclusive and checked against
            // chaserLoopRequest. Each call is a linear scan over all traffic for each candidate
            // slot.
            for (int i = 0; (int)stepsize + i <= 7999; i++)
            {
                bool used = false;
                foreach (AiAircraft aic in aiHandler.offlineTraffic)
                {
                    if (aic.chaserLoopRequest == (stepsize + i))
                    {
                        used = true;
                        break;
                    }
                }
                if (used == false) return (stepsize + i);
            }
            return DATA_REQUESTS.NO_REQUEST;
        }

        // simconnect data need to be UInt, whereas SimVar AI Mangement API is int16 with -180...+180 range
        // convert to UInt translating negative values in SimConnect encoding
        private uint EncodeInt(int val)
        {
            // Input is clamped to half of Int16.MaxValue, so 32767 / 2 = 16383 in integer
            // division, giving a range of -16383 to +16383.
            if (val > Int16.MaxValue / 2) val = Int16.MaxValue / 2;
            if (val < 0 - (Int16.MaxValue / 2)) val = 0 - (Int16.MaxValue / 2);

            if (val >= 0) return Convert.ToUInt32(val);
            else return Convert.ToUInt32(UInt32.MaxValue + val);
        }

        // initial approach for rate dampening when putting AI into FREEZE
        // FREEZE in the AI Simvar API works by simply resetting the vertical and rotational rates to the values when freeze was set.
        // most acceleration and deacceleration is done very smoothly by the API itself, but - when accelerating in turns, one can
        // often see the aircraft flying "backwards", which is due to the acceleration in FREEZE mode with the old rotational rate.
        // we will dampen this effect by scaling down FREEZE rotation rate when directly opposing frozen rates and smaller in absolute terms.
        private int DampenRate(int rate1, int rate2)
        {
            // Damping applies only when the signs are opposed. Equal signs, or either rate at
            // zero, return rate2 unchanged.
            if (rate1 < 0 && rate2 > 0)
            {
                // The factor is the reciprocal of the gap between the rates. For example, rate1 =
                // -100 and rate2 = 300 gives 1/400, so 300 * 0.0025 rounds to 1.
                double ratediff = 1 / ((double)rate2 - (double)rate1);
                // With opposed integer signs the gap is at least 2, so the factor stays at or
                // below 0.5. This 0.15 fallback cannot be reached with those inputs.
                if (ratediff > 1.0) ratediff = 0.15;
                return Convert.ToInt32((double)rate2 * ratediff);
            }
            else if (rate1 > 0 && rate2 < 0)
            {
                // Mirror case of the first branch; rate2 is negative here, so the damped result
                // keeps rate2's sign.
                double ratediff = 1 / ((double)rate1 - (double)rate2);
                if (ratediff > 1.0) ratediff = 0.15;
                return Convert.ToInt32((double)rate2 * ratediff);
            }
            else return rate2;
        }

        // actual rate change per 150ms have been capped around 10000, limiting max rotational rates to +-66,6°/s.
        // An empirical check has shown that responses above this cap are more-or-less linear with a coefficient
        // of around 5.0. That is, the applied rate is actually 0.2 the wanted one.
        private int LinearizeRate(int rate)
        {
            if (rate > 10000)
            {
                // Only the part above 10000 is scaled by 0.2. For example, 15000 becomes 10000 +
                // 5000 * 0.2 = 11000. Negative rates are never scaled.
                double x = (double)rate - 10000.0;
                x = 10000 + x * 0.2;
                return Convert.ToInt32(x);
            }
            else return rate;
        }

        private void cbHeliMil_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                OfflineTrafficPercentages percentForm = new OfflineTrafficPercentages();
                percentForm.StartPosition = FormStartPosition.CenterParent;
                percentForm.ShowDialog(this);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
