/*
 * Small WinForms dialog that lists nearby airports and shows the runway or taxiway points of the
 * chosen one as markers in the main dialog. On load it fills the combo box with the airports in
 * range of the user position. The Display button reads the points from the runway database and
 * hands them to MainDialog.
 */
using BellaRia.Database;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BellaRia.Database
{
  public class SceneryDisplay : Form
  {

    public SceneryDisplay()
    {
      this.InitializeComponent();
       Load += SceneryDisplay_Load;
    }

    /// <summary>
    /// Asks for airports within a range of 20 around MainDialog's user position, and sorts the
    /// names so the drop-down lists them in order.
    /// </summary>
    private void SceneryDisplay_Load(object sender, System.EventArgs e)
    {
      //preload airport list around user
      List<string> icaos = Definitions.Instance.rwDB.GetAirportsInRange(MainDialog.Instance.userPosition, 20);
      icaos.Sort();
      foreach (string icao in icaos)
      {
        cbIcaos.Items.Add(icao);
      }
    }

    /// <summary>
    /// Does nothing without a selection. The checked radio button picks the point source, and taxi
    /// points are converted to GeoLocation so both cases pass the same list type. With neither
    /// button checked, points stays null and no markers are shown.
    /// </summary>
    private void button2_Click(object sender, System.EventArgs e)
    {
      List<GeoLocation> points = null;
      string icao;
      if (cbIcaos.SelectedItem == null)
        return;
      icao = cbIcaos.SelectedItem.ToString();

      if (rbRunways.Checked)
      {
        points = Definitions.Instance.rwDB.GetRunwayPointsForAirport(icao);
      }

      if (rbTaxiways.Checked)
      {
        List < TaxiPointInformation> twPoints = Definitions.Instance.rwDB.GetTaxiwayPointsForAirport(icao);
        points = new List<GeoLocation>();
        foreach (TaxiPointInformation twPoint in twPoints)
        {
          points.Add(new GeoLocation(twPoint.latitude, twPoint.longitude));
        }
      }

      if (points != null)
        MainDialog.Instance.ShowMarkers(points);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.rbTaxiways = new System.Windows.Forms.RadioButton();
      this.rbRunways = new System.Windows.Forms.RadioButton();
      this.button2 = new System.Windows.Forms.Button();
      this.cbIcaos = new System.Windows.Forms.ComboBox();
      this.SuspendLayout();
      // 
      // rbTaxiways
      // 
      this.rbTaxiways.AutoSize = true;
      this.rbTaxiways.Location = new System.Drawing.Point(82, 48);
      this.rbTaxiways.Name = "rbTaxiways";
      this.rbTaxiways.Size = new System.Drawing.Size(65, 17);
      this.rbTaxiways.TabIndex = 36;
      this.rbTaxiways.Text = "taxiways";
      this.rbTaxiways.UseVisualStyleBackColor = true;
      // 
      // rbRunways
      // 
      this.rbRunways.AutoSize = true;
      this.rbRunways.Checked = true;
      this.rbRunways.Location = new System.Drawing.Point(12, 48);
      this.rbRunways.Name = "rbRunways";
      this.rbRunways.Size = new System.Drawing.Size(64, 17);
      this.rbRunways.TabIndex = 35;
      this.rbRunways.TabStop = true;
      this.rbRunways.Text = "runways";
      this.rbRunways.UseVisualStyleBackColor = true;
      // 
      // button2
      // 
      this.button2.Location = new System.Drawing.Point(164, 30);
      this.button2.Name = "button2";
      this.button2.Size = new System.Drawing.Size(72, 24);
      this.button2.TabIndex = 34;
      this.button2.Text = "Display";
      this.button2.UseVisualStyleBackColor = true;
      this.button2.Click += new System.EventHandler(this.button2_Click);
      // 
      // cbIcaos
      // 
      this.cbIcaos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbIcaos.FormattingEnabled = true;
      this.cbIcaos.Location = new System.Drawing.Point(12, 12);
      this.cbIcaos.Name = "cbIcaos";
      this.cbIcaos.Size = new System.Drawing.Size(121, 21);
      this.cbIcaos.TabIndex = 33;
      // 
      // SceneryDisplay
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(270, 93);
      this.Controls.Add(this.rbTaxiways);
      this.Controls.Add(this.rbRunways);
      this.Controls.Add(this.button2);
      this.Controls.Add(this.cbIcaos);
      this.Name = "SceneryDisplay";
      this.Text = "SceneryDisplay";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.RadioButton rbTaxiways;
    private System.Windows.Forms.RadioButton rbRunways;
    private System.Windows.Forms.Button button2;
    private System.Windows.Forms.ComboBox cbIcaos;
  }
}
