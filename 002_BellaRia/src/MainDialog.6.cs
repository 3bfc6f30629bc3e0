/*
 * Lets the main form steer AI aircraft and the user view through SimConnect. Taxiing AI are held
 * by toggling a position freeze and released the same way, any mix of axes can be frozen on
 * demand, and a timer pans the user view. It also picks unused data-request IDs for chaser objects
 * and holds small helpers that clamp, encode and soften integer rates. HoldShortAi and
 * ContinueTaxiAi work as a pair: the first saves the traffic state before overwriting it, and the
 * second restores that saved value.
 */
using LockheedMartin.Prepar3D.SimConnect;
using BellaRia.Helpers;
using BellaRia.OfflineTraffic;
using System;
using System.Windows;
using System.Windows.Forms;

namespace BellaRia
{
    public partial class MainDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Both this method and ContinueTaxiAi send the same toggle event with value 1. The freeze
        /// stays in step with the traffic state only if the two calls alternate.
        /// </summary>
        private void HoldShortAi(AiAircraft aiac, TRAFFICSTATE state)
        {

            aiac.previousTrafficState = aiac.trafficState;
            aiac.trafficState = state;

            simconnect.TransmitClientEvent(aiac.objectId, EVENTS.FREEZE_LAT_LON_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.DEFAULT);

        }

        private void ContinueTaxiAi(AiAircraft aiac)
        {
            // Restores the state saved by HoldShortAi. Without a prior hold, this restores
            // whatever previousTrafficState already held.
            aiac.trafficState = aiac.previousTrafficState;
            simconnect.TransmitClientEvent(aiac.objectId, EVENTS.FREEZE_LAT_LON_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.DEFAULT);

        }

        private void cbStaticAc_MouseDown(object sender, MouseEventArgs e)
        {

            // Only a right click opens the parking source dialog. It is shown modally, centered on
            // this form.
            if (e.Button == MouseButtons.Right)
            {

                ParkingSourceChoice p = new ParkingSourceChoice();
                p.StartPosition = FormStartPosition.CenterParent;
                p.ShowDialog(this);
            }

        }

        private void panTimer_Tick(object sender, EventArgs e)
        {

            // Each tick sends one pan step. Values 0 and 2 pan left, 1 and 3 pan right, and any
            // other value sends nothing.
            switch(panViewDirection){
                case 0:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_LEFT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    break;
                case 1:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_RIGHT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    break;
                case 2:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_LEFT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    break;
                case 3:
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_RIGHT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    break;
            }

        }

        /// <summary>
        /// The single isFrozen flag decides the direction for every selected axis at once. If set,
        /// each chosen axis gets value 0 and the flag is cleared; otherwise each gets 1 and the
        /// flag is set. Unselected axes get no event, yet the flag still flips, so a call with all
        /// three false only flips the flag.
        /// </summary>
        public void ToggleFreeze(AiAircraft aic, bool latlon, bool alt, bool att)
        {

            if (aic.isFrozen)
            {
                aic.isFrozen = false;
                if (latlon)
                {
                    simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
              }

                if (alt)
                {
                    simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ALTITUDE_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                }

                if (att)
                {
                    simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ATTITUDE_TOGGLE, 0, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                }
               
            } else
            {
                aic.isFrozen = true;
                if (latlon)
                {
                    simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                }

                if (alt)
                {
                    simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ALTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                }

                if (att)
                {
                    simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ATTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                }

                
            }
        }

        private void cbHeliMil_Click(object sender, EventArgs e)
        {
            // The check box state goes straight into the profile's AddOfflineTraffic setting.
            profile.AddOfflineTraffic = cbHeliMil.Checked;
        }

        private void nudMilCount_ValueChanged(object sender, EventArgs e)
        {
            // The up-down control's decimal value is converted to double for the profile
            // percentage.
            profile.OfflineTrafficPercent = Convert.ToDouble(this.nudMilCount.Value);
        }

        /// <summary>
        /// Scans IDs upward from CREATE_AI_CHASER_BASE to 8499 inclusive and returns the first one
        /// no offline-traffic aircraft holds as chaserCreateRequest. Only aiHandler.offlineTraffic
        /// is checked. Returns NO_REQUEST when every ID in range is taken.
        /// </summary>
        public DATA_REQUESTS GetFreeAiChaserCreateRequest()
        {
            DATA_REQUESTS start = DATA_REQUESTS.CREATE_AI_CHASER_BASE;

            for (int i = 0; (int)start + i <= 8499; i++)
            {
                bool isUsed = false;
                foreach (AiAircraft ac in aiHandler.offlineTraffic)
                {
                    if ((int)ac.chaserCreateRequest == (int)start + i)
                    {
                        isUsed = true;
                        break;
                    }
                }
                if (!isUsed)
                {
                    return (DATA_REQUESTS)((int)start + i);
                }
            }
            return DATA_REQUESTS.NO_REQUEST;
        }
        /// <summary>
        /// Same scan as GetFreeAiChaserCreateRequest, but over chaserLoopRequest, starting at
        /// AI_CHASER_LOOP_BASE and ending at 7999 inclusive.
        /// </summary>
        public DATA_REQUESTS GetFreeAiChaserLoopRequest()
        {
            DATA_REQUESTS start = DATA_REQUESTS.AI_CHASER_LOOP_BASE;

            for (int i = 0; (int)start + i <= 7999; i++)
            {
                bool isUsed = false;
                foreach (AiAircraft ac in aiHandler.offlineTraffic)
                {
                    if ((int)ac.chaserLoopRequest == (int)start + i)
                    {
                        isUsed = true;
                        break;
                    }
                }
                if (!isUsed)
                {
                    return (DATA_REQUESTS)((int)start + i);
                }
            }
            return DATA_REQUESTS.NO_REQUEST;
        }

        /// <summary>
        /// Values are first clamped to ±16383. A negative value becomes 4294967295 plus val, so -1
        /// gives 4294967294 and -16383 gives 4294950912.
        /// </summary>
        private uint EncodeInt(int val)
        {
            if (val> 16383) {
                val = 16383;
            }
            if (val < -16383)
            {
                val = -16383;
            }
            if (val >= 0)
            {
                return Convert.ToUInt32(val);
            }
            else
            {
                return Convert.ToUInt32(4294967295L + val);
            }
        }
        /// <summary>
        /// When the two rates have opposite signs, rate2 is scaled by one over their gap. For
        /// example, rate1 -100 and rate2 100 give 1/200 × 100 = 0.5, which Convert.ToInt32 rounds
        /// to even, giving 0. Rates with the same sign, or a zero, return rate2 unchanged.
        /// </summary>
        private int DampenRate(int rate1, int rate2)
        {
            if (rate1 < 0 && rate2 > 0)
            {
                double rate = (double)1.0 / (double)(rate2 - rate1);
                if (rate > 1)
                {
                    rate = 0.15;
                }
                return Convert.ToInt32(rate2 * rate);
            }
            else if (rate1 > 0 && rate2 < 0)
            {
                double rate = (double)1.0 / (double)(rate1 - rate2);
                if (rate > 1)
                {
                    rate = 0.15;
                }
                return Convert.ToInt32(rate2 * rate);
            }
            return rate2;
        }
        /// <summary>
        /// Above 10000 only a fifth of the excess is kept, so 15000 becomes 10000 + 1000 = 11000.
        /// Values at or below 10000, negatives included, pass through.
        /// </summary>
        private int LinearizeRate(int rate)
        {
            if (rate > 10000)
            {
               double rateRelative = rate - 10000;
               rateRelative = 10000 + (rateRelative * 0.2);
                return Convert.ToInt32(rateRelative);
            }
            return rate;
        }


        private void cbHeliMil_MouseClick(object sender, MouseEventArgs e)
        {
            // Only a right click opens the offline traffic percentages dialog. It is shown modally
            // over this form.
            if (e.Button == MouseButtons.Right)
            {
                OfflineTrafficPercentages p = new OfflineTrafficPercentages();
                p.StartPosition = FormStartPosition.CenterParent;
                p.ShowDialog(this);
            }
        }
      /// <summary>
      /// Designer components are released only on an explicit dispose. The base form is disposed in
      /// every case.
      /// </summary>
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
