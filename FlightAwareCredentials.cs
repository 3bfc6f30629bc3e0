/*
 * Dialog that collects a FlightAware user name and API key, prefilled from the shared Definitions
 * instance and written back to it. Submit is enabled only while both boxes hold text. Submitting
 * stores both values, closes the dialog and then calls MainDialog's connect handler. The hint box
 * shows a fixed cost notice.
 */
using System;
using System.Windows.Forms;

namespace BellaRia
{
	public partial class FlightAwareCredentials : Form
	{
		public FlightAwareCredentials()
		{
			InitializeComponent();

			// Starts disabled. Setting the prefilled text below raises TextChanged, so two stored
			// non-empty values enable the button before the form is shown.
			button1.Enabled = false;
			if (Definitions.Instance.FlightAwareUser != null)
				tbUserName.Text = Definitions.Instance.FlightAwareUser;
			if (Definitions.Instance.FlightAwareApiKey != null)
				tbAPIKey.Text = Definitions.Instance.FlightAwareApiKey;

			rtbFlightAwareHint.Text = "IMPORTANT:\n";
			rtbFlightAwareHint.Text += "USING FlightAware IS NOT FREE OF CHARGE!\n\n";
			rtbFlightAwareHint.Text += "To access the FlightAware API services ";
			rtbFlightAwareHint.Text += "it is required that you have your own account on FlightAware and an API key !\n";
			rtbFlightAwareHint.Text += "This application does not save or otherwise transmit your FlightAware credentials. ";
			rtbFlightAwareHint.Text += "Melbetra-SI will never charge you for using this online service, ";
			rtbFlightAwareHint.Text += "you will be billed by FlightAware directly under their terms and conditions\n\n";
			rtbFlightAwareHint.Text += "Example:\n";
			rtbFlightAwareHint.Text += "Assuming that at a major airport the API returns 50 aircraft in each call.\n";
			// These figures are fixed text: 4 × 3 × 0.0079 = 0.0948 per minute, and times 60 =
			// 5.688 per hour.
			rtbFlightAwareHint.Text += "Total cost would be 4x3x0.0079 = $0.0948 per minute or $5.688 per hour.\n";
			rtbFlightAwareHint.Text += "(4 calls per minute with 3 additional batches of 15 aircraft required to hold the 50 datasets)\n";
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void button1_Click(object sender, EventArgs e)
		{
			// Rechecks the fields so empty input never overwrites the stored credentials.
			if (string.IsNullOrEmpty(tbUserName.Text) || string.IsNullOrEmpty(tbAPIKey.Text))
				return;

			Definitions.Instance.FlightAwareUser = tbUserName.Text;
			Definitions.Instance.FlightAwareApiKey = tbAPIKey.Text;
			this.Close();

			// Runs after Close with a null sender and null arguments, so the handler must not
			// depend on either.
			MainDialog.Instance.buttonConnect_Click(null, null);
		}

		/// <summary>
		/// Shared by both text boxes, so editing either one re-evaluates the button.
		/// </summary>
		private void tb_TextChanged(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(tbUserName.Text) || string.IsNullOrEmpty(tbAPIKey.Text))
			{
				button1.Enabled = false;
				return;
			}
			button1.Enabled = true;
		}
	}
}
