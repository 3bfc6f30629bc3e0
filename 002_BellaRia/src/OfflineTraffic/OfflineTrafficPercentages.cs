/*
 * Edits the three offline-traffic density percentages held in Definitions.Instance: general
 * aviation, helicopters and military. The constructor loads the stored values into the spinners.
 * Each spinner writes its value straight back on every change, so there is no separate save step.
 */
using System;
using System.Windows.Forms;


namespace BellaRia.OfflineTraffic
{
    public partial class OfflineTrafficPercentages : Form
    {
        public OfflineTrafficPercentages()
        {
            InitializeComponent();

            // Setting Value raises ValueChanged, which writes the same value back. A stored value
            // outside a spinner's Minimum–Maximum range makes this setter throw
            // ArgumentOutOfRangeException.
            nudGaPerc.Value = System.Convert.ToDecimal(Definitions.Instance.OfflineTrafficPercentGA);
            nudHeliPerc.Value = System.Convert.ToDecimal(Definitions.Instance.OfflineTrafficPercentHelo);
            nudMilPerc.Value = System.Convert.ToDecimal(Definitions.Instance.OfflineTrafficPercentMil);
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void nudGaPerc_ValueChanged(object sender, EventArgs e)
        {
            Definitions.Instance.OfflineTrafficPercentGA = System.Convert.ToDouble(nudGaPerc.Value);
        }

        private void nudHeliPerc_ValueChanged(object sender, EventArgs e)
        {
            Definitions.Instance.OfflineTrafficPercentHelo = System.Convert.ToDouble(nudHeliPerc.Value);
        }

        private void nudMilPerc_ValueChanged(object sender, EventArgs e)
        {
            Definitions.Instance.OfflineTrafficPercentMil = System.Convert.ToDouble(nudMilPerc.Value);
        }
    }
}
