/*
 * Lets the user pick a nearby airport and show its runway or taxiway points as markers on the main
 * dialog. On load, the combo box is filled from the runway database with airports near
 * MainDialog's user position. The Display button then queries that same database for the chosen
 * airport and passes the points to MainDialog.Instance.ShowMarkers. Both handlers rely on the
 * Definitions and MainDialog instances existing before the form loads.
 */
using BellaRia.Database;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BellaRia.Database
{
    public class SceneryDisplay : Form
    {
        private RadioButton rbTaxiways;
        private RadioButton rbRunways;
        private Button button2;
        private ComboBox cbIcaos;
        private IContainer components = null;

        public SceneryDisplay()
        {
            InitializeComponent();
            // Load is raised before the form is first shown, so the database is queried then
            // rather than during construction.
            Load += SceneryDisplay_Load;
        }

        private void SceneryDisplay_Load(object sender, EventArgs e)
        {
            // Offers only airports within 20 of the user's position, sorted for the list. The
            // combo box is filled once, when the form loads.
            List<string> icaos = Definitions.Instance.rwDB.GetAirportsInRange(MainDialog.Instance.userPosition, 20);
            icaos.Sort();
            foreach (string icao in icaos)
            {
                cbIcaos.Items.Add(icao); ;
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            List<GeoLocation> pointList = null;
            // The DropDownList style allows no typed text, so SelectedItem is null only until an
            // item is picked or when the range query returned no airports.
            if (cbIcaos.SelectedItem == null)
                return;
            string selectedAirport = cbIcaos.SelectedItem.ToString();
            // Runways starts checked and the radio buttons are exclusive, so exactly one list is
            // built. Taxi points are reduced to plain locations for the map.
            if (rbRunways.Checked)
            {
                pointList = Definitions.Instance.rwDB.GetRunwayPointsForAirport(selectedAirport);
            }
            if (rbTaxiways.Checked)
            {
                List<TaxiPointInformation> points = Definitions.Instance.rwDB.GetTaxiwayPointsForAirport(selectedAirport);
                pointList = new List<GeoLocation>();
                foreach (var point in points)
                    pointList.Add(new GeoLocation(point.latitude, point.longitude));
            }
            if (pointList != null)
                MainDialog.Instance.ShowMarkers(pointList);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            rbTaxiways = new RadioButton();
            rbRunways = new RadioButton();
            button2 = new Button();
            cbIcaos = new ComboBox();
            SuspendLayout();
            rbTaxiways.AutoSize = true;
            rbTaxiways.Location = new Point(82, 48);
            rbTaxiways.Name = "rbTaxiways";
            rbTaxiways.Size = new Size(65, 17);
            rbTaxiways.TabIndex = 36;
            rbTaxiways.Text = "taxiways";
            rbTaxiways.UseVisualStyleBackColor = true;
            rbRunways.AutoSize = true;
            rbRunways.Checked = true;
            rbRunways.Location = new Point(12, 48);
            rbRunways.Name = "rbRunways";
            rbRunways.Size = new Size(64, 17);
            rbRunways.TabIndex = 35;
            rbRunways.TabStop = true;
            rbRunways.Text = "runways";
            rbRunways.UseVisualStyleBackColor = true;
            button2.Location = new Point(164, 30);
            button2.Name = "button2";
            button2.Size = new Size(72, 24);
            button2.TabIndex = 34;
            button2.Text = "Display";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            cbIcaos.DropDownStyle = ComboBoxStyle.DropDownList;
            cbIcaos.FormattingEnabled = true;
            cbIcaos.Location = new Point(12, 12);
            cbIcaos.Name = "cbIcaos";
            cbIcaos.Size = new Size(121, 21);
            cbIcaos.TabIndex = 33;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(270, 93);
            Controls.Add(rbTaxiways);
            Controls.Add(rbRunways);
            Controls.Add(button2);
            Controls.Add(cbIcaos);
            Name = "SceneryDisplay";
            Text = "SceneryDisplay";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
