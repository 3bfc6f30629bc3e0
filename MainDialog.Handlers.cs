/*
 * Event handlers and helpers of the main window, which copy most control changes straight into the
 * shared profile and talk to the simulator through the shared simconnect field; many handlers
 * treat a null simconnect as "not connected" and do nothing. AdjustCamerasCfg picks the
 * simulator's cameras.cfg path into camerasCfgFileName, and ReadNewCfg reads that file together
 * with an aircraft.cfg to number camera subviews and build the category list. Weather and time are
 * fetched from online sources and pushed into the simulator. Planes pass through a route finder
 * that runs its own window on a separate STA thread, and new AI planes wait in a keyed create
 * buffer for the poll thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;
using BellaRia.AiPlanes;
using BellaRia.ConfigFiles;
using BellaRia.Database;
using BellaRia.KML;
using BellaRia.OnlineClient;
using BellaRia.Properties;
using LockheedMartin.Prepar3D.SimConnect;

namespace BellaRia
{
  /// <summary>
  ///     Main window GUI code
  /// </summary>
  public partial class MainDialog : Form
  {
    /// <summary>
    /// Rebuilds categories and profile.AircraftCameras from the global cameras.cfg (if present) and
    /// the given aircraft.cfg; errors surface as a message box instead of propagating.
    /// </summary>
    public void ReadNewCfg(string filename)
    {
      try
      {
        // Without an aircraft title nothing is touched, so the previous lists stay as they were.
        if (aircraftName.title == null)
          return;
        // Both lists are emptied before reading, so a failed ReadCfg below leaves them empty and
        // selectedAircraftCfg null.
        categories.Clear();
        profile.AircraftCameras.Clear();
        var actualCategories = new List<Category>();
        selectedAircraftCfg = new AircraftCfg(aircraftName.title);
        bool retVal = selectedAircraftCfg.ReadCfg(filename);
        if (retVal == false)
        {
          selectedAircraftCfg = null;
          return;
        }

        // One running counter per camera category; each definition gets the next subview number of
        // its own category, and the aircraft definitions continue the counts begun by the global
        // ones.
        int id = 0;
        int idCustom = 0;
        int idAircraft = 0;
        int idExternal = 0;
        int idOutside = 0;
        int idRunway = 0;
        int idTower = 0;
        int idPilot = 0;
        int idTraffic = 0;
        int idWorldObject = 0;
        var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var cameraNames = new List<string>();
        if (File.Exists(camerasCfgFileName))
        {
          selectedCamerasCfg = new CamerasCfg();
          selectedCamerasCfg.ReadCfg(camerasCfgFileName);
          actualCategories.AddRange(selectedCamerasCfg.categories);
          // Global cockpit cameras start below zero, e.g. beforeVCIndex 2 gives them -2, -1, 0 and
          // so on.
          idExternal = 0 - selectedCamerasCfg.beforeVCIndex;
          foreach (var cd in selectedCamerasCfg.cameraDefinitions)
          {
            // Definitions without category or title get no subview number and are not listed.
            if ((cd.category == null) || (cd.title == null))
              continue;
            // Comparison is case-insensitive; a category matching none of the nine names keeps
            // whatever subviewNumber it had.
            if (cd.category.ToLower().Equals("custom"))
              cd.subviewNumber = idCustom++;
            else
            if (cd.category.ToLower().Equals("aircraft"))
              cd.subviewNumber = idAircraft++;
            else
            if (cd.category.ToLower().Equals("cockpit"))
              cd.subviewNumber = idExternal++;
            else
            if (cd.category.ToLower().Equals("tower"))
              cd.subviewNumber = idTower++;
            else
            if (cd.category.ToLower().Equals("outside"))
              cd.subviewNumber = idOutside++;
            else
            if (cd.category.ToLower().Equals("pilot"))
              cd.subviewNumber = idPilot++;
            else
            if (cd.category.ToLower().Equals("worldobject"))
              cd.subviewNumber =
                  idWorldObject++;
            else
            if (cd.category.ToLower().Equals("airtraffic"))
              cd.subviewNumber =
                  idTraffic++;
            else
            if (cd.category.ToLower().Equals("runway"))
              cd.subviewNumber = idRunway++;
            id++;
            if (cd.category.ToLower().Equals("custom"))
              cameraNames.Add(cd.id + ": " + cd.title + " (global)");
            else
              cameraNames.Add("* " + cd.id + ": " + cd.title + " (global)");
            id++;
          }

          // Cockpit numbering for the aircraft file resumes after afterVCIndex, e.g. afterVCIndex
          // 4 makes the first aircraft cockpit camera 5.
          idExternal = selectedCamerasCfg.afterVCIndex + 1;
        }

        actualCategories.AddRange(selectedAircraftCfg.categories);
        id = 0;
        // Aircraft definitions are numbered after the global ones, so a global "custom" camera 0
        // pushes the first aircraft custom camera to 1.
        foreach (var acd in selectedAircraftCfg.cameraDefinitions)
        {
          if ((acd.category == null) || (acd.title == null))
            continue;

          if (acd.category.ToLower().Equals("custom"))
            acd.subviewNumber = idCustom++;
          else
          if (acd.category.ToLower().Equals("aircraft"))
            acd.subviewNumber = idAircraft++;
          else
          if (acd.category.ToLower().Equals("cockpit"))
            acd.subviewNumber = idExternal++;
          else
          if (acd.category.ToLower().Equals("tower"))
            acd.subviewNumber = idTower++;
          else
          if (acd.category.ToLower().Equals("outside"))
            acd.subviewNumber = idOutside++;
          else
          if (acd.category.ToLower().Equals("pilot"))
            acd.subviewNumber = idPilot++;
          else
          if (acd.category.ToLower().Equals("worldobject"))
            acd.subviewNumber = idWorldObject++;
          else
          if (acd.category.ToLower().Equals("airtraffic"))
            acd.subviewNumber = idTraffic++;
          else
          if (acd.category.ToLower().Equals("runway"))
            acd.subviewNumber = idRunway++;

          id++;
          // Only aircraft or cockpit cameras whose origin is "center" or "virtual cockpit" (any
          // case) are offered in the profile, as "id: title".
          if (((acd.category.ToLower().Equals("aircraft")
              || acd.category.ToLower().Equals("cockpit")) && "center".Equals(acd.origin?.ToLower()))
                 || ((acd.category.ToLower().Equals("aircraft")
                   || acd.category.ToLower().Equals("cockpit")) && "virtual cockpit".Equals(acd.origin?.ToLower())))
            profile.AircraftCameras.Add(acd.id + ": " + acd.title);
        }

        // The list is rebuilt in Specifications.category order; categories whose names are not in
        // that list are dropped.
        categories.Clear();

        // taking categories in order given by Spec.category
        foreach (string strCategory in Specifications.category)
          foreach (var acCategory in actualCategories)
          {
            // For each specified name only the first matching actual category is taken, thanks to
            // the break below.
            if (acCategory.catName.ToLower().Equals(strCategory.ToLower()))
            {
              bool found = false;
              foreach (var cat in categories)
                if (acCategory.catName.ToLower().Equals(cat.catName.ToLower()))
                {
                  found = true;
                  // When a same-named category is already present, cycling is hidden only if both
                  // entries hide it.
                  if (cat.cycleHidden && !acCategory.cycleHidden)
                    cat.cycleHidden = false;
                  break;
                }
              if (!found)
                categories.Add(acCategory);
              break;
            }
          }
      }
      catch (Exception ex)
      {
        // Any exception while reading ends the method here; the lists keep whatever state they
        // reached.
        MessageBox.Show("Error reading aircraft.cfg: \n<" + ex.Message + ">", "BellaRia", MessageBoxButtons.OK,
          MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
      }
    }

    // THIS ADDS THE VC INTO camera.cfg
    private void AdjustCamerasCfg()
    {
      // Set only when a "CycleHidden = No" line is written or inserted; it decides whether the
      // restart notice appears.
      var writeConfig = false;
      var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
      var cameraNames = new List<string>();
      // Each simulator type selects its own AppData folder; an unlisted type leaves
      // camerasCfgFileName unchanged.
      if (actualSim == SIMULATOR.FSX)
      {
        camerasCfgFileName = Path.Combine(appDataPath, "Microsoft");
        camerasCfgFileName = Path.Combine(camerasCfgFileName, "FSX");
        camerasCfgFileName = Path.Combine(camerasCfgFileName, "cameras.cfg");
      }

      if (actualSim == SIMULATOR.FSX_SE)
      {
        camerasCfgFileName = Path.Combine(appDataPath, "Microsoft");
        camerasCfgFileName = Path.Combine(camerasCfgFileName, "FSX_SE");
        camerasCfgFileName = Path.Combine(camerasCfgFileName, "cameras.cfg");
        // fall back to the FSX folder
        if (!File.Exists(camerasCfgFileName))
        {
          camerasCfgFileName = Path.Combine(appDataPath, "Microsoft");
          camerasCfgFileName = Path.Combine(camerasCfgFileName, "FSX");
          camerasCfgFileName = Path.Combine(camerasCfgFileName, "cameras.cfg");
        }
      }

      if (actualSim == SIMULATOR.P3D_V1)
      {
        camerasCfgFileName = Path.Combine(appDataPath, "Lockheed Martin");
        camerasCfgFileName = Path.Combine(camerasCfgFileName, "Prepar3D");
        camerasCfgFileName = Path.Combine(camerasCfgFileName, "cameras.cfg");
      }

      if (actualSim == SIMULATOR.P3D_V2)
      {
        camerasCfgFileName = Path.Combine(appDataPath, "Lockheed Martin");
        camerasCfgFileName = Path.Combine(camerasCfgFileName, "Prepar3D v2");
        camerasCfgFileName = Path.Combine(camerasCfgFileName, "cameras.cfg");
      }

      if (actualSim == SIMULATOR.P3D_V3)
      {
        camerasCfgFileName = Path.Combine(appDataPath, "Lockheed Martin");
        camerasCfgFileName = Path.Combine(camerasCfgFileName, "Prepar3D v3");
        camerasCfgFileName = Path.Combine(camerasCfgFileName, "cameras.cfg");
      }

      if (actualSim == SIMULATOR.P3D_V4)
      {
        camerasCfgFileName = Path.Combine(appDataPath, "Lockheed Martin");
        camerasCfgFileName = Path.Combine(camerasCfgFileName, "Prepar3D v4");
        camerasCfgFileName = Path.Combine(camerasCfgFileName, "cameras.cfg");
      }

      // An empty name makes the File.Exists check below false and tells ReadNewCfg there is no
      // global cameras.cfg.
      if (!File.Exists(camerasCfgFileName))
        camerasCfgFileName = "";

      if (File.Exists(camerasCfgFileName))
      {
        // THE MODIFIED cameras.cfg IS RE-WRITTEN IN PLACE.
        // A BACKUP IN cameras.cfg_LLTXBAK IS CREATED EVERY TIME
        //  A SAVE IS DONE
        // A STOCK ORIG IS COPIED TO cameras.cfg_orig BEFORE THE FIRST SAVE
        // TAKES PLACE
        var reader = new StreamReader(camerasCfgFileName, Encoding.Default, true);
        var newCamCfg = new List<string>();
        string line;
        var foundLLT = false;
        // Copies the file line by line, watching for the section whose title mentions "ai planes".
        while ((line = reader.ReadLine()) != null)
        {
          if (line.ToLower().Contains("title") && (line.ToLower().Contains("ai planes")))
            foundLLT = true;
          // A CycleHidden line inside that section decides the outcome: a value containing "no" or
          // "false" means the file is already set up and it is left untouched.
          if (foundLLT && line.ToLower().Contains("cyclehidden"))
          {
            writeConfig = (line.ToLower().Contains("no") || line.ToLower().Contains("false") ? false : true);
            if (writeConfig == false)
            {
              reader.Close();
              return;
            }

            // Any other value, e.g. "CycleHidden = Yes", is replaced by "No" so the camera is
            // included when cycling views.
            newCamCfg.Add("CycleHidden = No");
            writeConfig = true;
            foundLLT = false;
          }
          else
          {
            newCamCfg.Add(line);
          }

          // Reaching the next CameraDefinition header while still inside the section means it had
          // no CycleHidden line, so one is inserted before that header.
          if (foundLLT && line.ToLower().Contains("cameradefinition"))
          {
            // The header was just appended by the else branch above; it is taken off, and then
            // re-added after the inserted line and a blank line.
            newCamCfg.RemoveAt(newCamCfg.Count - 1);
            newCamCfg.Add("CycleHidden = No");
            newCamCfg.Add(" ");
            newCamCfg.Add(line);
            writeConfig = true;
            foundLLT = false;
          }
        }

        reader.Close();

        // Past this point the file is always rewritten, even when no line changed.
        var path = camerasCfgFileName + "_LLTXBAK";

        // An existing backup is deleted because File.Move below fails if its target already
        // exists; with no backup yet, this is the first save, and the untouched original is
        // preserved as _orig.
        if (File.Exists(path))
        {
          File.Delete(camerasCfgFileName + "_LLTXBAK");
        }
        else
        {
          if (!File.Exists(camerasCfgFileName + "_orig"))
            File.Copy(camerasCfgFileName, camerasCfgFileName + "_orig");
        }

        File.Move(camerasCfgFileName, camerasCfgFileName + "_LLTXBAK");
        // Writes with the system default ANSI encoding, the same one used as fallback when
        // reading.
        var writer = new StreamWriter(camerasCfgFileName, false, Encoding.Default);
        foreach (string entryLine in newCamCfg)
          writer.WriteLine(entryLine);
        writer.Close();
      }

      if (writeConfig)
        MessageBox.Show("Cameras.cfg has been configured for BellaRia!\n\nPLEASE RESTART YOUR SIMULATOR NOW!");
    }

    private void bSetWeather_Click(object sender, EventArgs e)
    {
      // Looks up the report nearest the user's position among allMetars; a null result leaves QNH
      // and simulator weather unchanged.
      closestMetar = noaaClient.RequestStationReports(userPosition, allMetars);
      if (closestMetar != null)
      {
        profile.QNH = closestMetar.qnh;
        nudQnH.Value = Convert.ToDecimal(closestMetar.qnh);
        SetWeather();
      }
      // Stamped even when no report was found.
      lastMetar= DateTime.Now;
    }

    /// <summary>
    /// Applies the nearest report as the global observation and then every report in allMetars
    /// observed under 60 minutes ago as a station observation.
    /// </summary>
    private void SetWeather()
    {
      if (closestMetar != null)
      {
        // Custom mode is set first so the observations below are not overridden by the simulator's
        // own weather.
        simconnect.WeatherSetModeCustom();
        string simMetar = closestMetar.GetSimMetar(true);
        simconnect.WeatherSetObservation(0, simMetar);

        var now = DateTime.Now;
        now = now.ToUniversalTime();
        foreach (var m in allMetars.Values)
        {
          // Both sides are in UTC; e.g. at 12:00Z a report from 11:10Z (50 min) is sent, one from
          // 10:55Z (65 min) is skipped, and a report stamped in the future gives a negative
          // difference and is sent.
          var diff = new TimeSpan(now.Ticks - m.ObservationTime.ToUniversalTime().Ticks);
          if (diff.TotalMinutes < 60)
          {
            simMetar = m.GetSimMetar(false);
            simconnect.WeatherSetObservation(0, simMetar);
          }
        }
      }
    }

    /// <summary>
    ///     Opens the scenery scanner while not connected; requires administrator rights
    /// </summary>
    /// <param name="sender">The sender of the event</param>
    /// <param name="e">unused EventArgs e</param>
    private void pictureBox1_Click(object sender, EventArgs e)
    {
      // Clicks while connected are ignored.
      if (simconnect == null)
      {
        bool runAsAdmin;
        using (WindowsIdentity id = WindowsIdentity.GetCurrent())
        {
          WindowsPrincipal principal = new WindowsPrincipal(id);
          runAsAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        // The scanner dialog opens only when the process runs with the Administrator role;
        // otherwise a notice is shown and nothing else happens.
        if (runAsAdmin)
        {
          var dlg = new SceneryScanner();
          dlg.StartPosition = FormStartPosition.CenterParent;
          dlg.ShowDialog(this);
        }
        else
        {
          if (MessageBox.Show(@"To scan your scenery library, BellaRia has to be started" + "\n\n" +
                " -As Administrator-",
              @"Missing privileges", MessageBoxButtons.OK, MessageBoxIcon.Hand) == DialogResult.OK)
            return;
        }
      }
    }

    /// <summary>
    /// Starts or stops the once-per-second AC_DATA request on the user aircraft; this method only
    /// ever clears geLiveActive, never sets it.
    /// </summary>
    public void ToggleGeLive()
    {
      if (!geLiveActive)
        simconnect.RequestDataOnSimObject(DATA_REQUESTS.GE_ONE_SECOND_LOOP, DEFINITIONS.AC_DATA,
            SimConnect.SIMCONNECT_OBJECT_ID_USER,
            SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
      else
      {
        geLiveActive = false;
        // Period NEVER cancels the running request under the same request id.
        simconnect.RequestDataOnSimObject(DATA_REQUESTS.GE_ONE_SECOND_LOOP, DEFINITIONS.AC_DATA,
            SimConnect.SIMCONNECT_OBJECT_ID_USER,
            SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
      }
    }

    private void bGeLiveView_Click(object sender, EventArgs e)
    {
      var geLiveStarter = new GoogleEarthStarter();
      geLiveStarter.StartPosition = FormStartPosition.CenterParent;
      geLiveStarter.ShowDialog(this);
    }

    /// <summary>
    /// ShowDialog blocks the caller until the wait window is closed, e.g. by CloseWaitWindow.
    /// </summary>
    public void ShowWaitWindow()
    {
      waitdlg = new WaitForRealTraffic();
      waitdlg.StartPosition = FormStartPosition.CenterParent;
      waitdlg.ShowDialog(this);
    }

    public void CloseWaitWindow()
    {
      if (waitdlg != null)
      {
        // The counter is reset only when a wait window actually existed.
        cycleCounter = 0;
        waitdlg.Close();
      }

      waitdlg = null;
    }

    /// <summary>
    /// Turning AI traffic off while connected asks the simulator for its traffic settings under the
    /// SET_AI_SLIDERS_ZERO request id.
    /// </summary>
    private void cbShowAiTraffic_CheckedChanged(object sender, EventArgs e)
    {
      profile.ShowAiTraffic = cbShowAiTraffic.Checked;
      if (!profile.ShowAiTraffic && simconnect != null)
        simconnect.RequestTrafficSettings(DATA_REQUESTS.SET_AI_SLIDERS_ZERO);
    }

    private void nudAiPercentage_ValueChanged(object sender, EventArgs e)
    {
      profile.ShowAiTrafficPercentage = Convert.ToUInt32(nudAiPercentage.Value);
    }

    private void nudAIThresholdAlt_ValueChanged(object sender, EventArgs e)
    {
      profile.ShowAiTrafficThresholdAlt = Convert.ToDouble(nudAIThresholdAlt.Value);
    }

    /// <summary>
    /// CheckedChanged fires on both radio buttons of the pair; only the newly checked one acts.
    /// </summary>
    private void rbLiveLive_CheckedChanged(object sender, EventArgs e)
    {
      if (rbLiveLive.Checked)
      {
        profile.mode = OPERATION_MODE.LIVE;
        gbLiveMode.Enabled = true;
        // A live connection is dropped and re-opened so the new mode takes effect; the 5 s sleep
        // blocks the UI thread.
        if (buttonDisconnect.Enabled)
        {
          buttonDisconnect_Click(null, null);
          Thread.Sleep(5000);
          buttonConnect_Click(null, null);
        }
      }
    }

    private void rbSimAi_CheckedChanged(object sender, EventArgs e)
    {
      if (rbSimAi.Checked)
      {
        profile.mode = OPERATION_MODE.SIMAI;
        gbLiveMode.Enabled = false;
        if (buttonDisconnect.Enabled)
        {
          buttonDisconnect_Click(null, null);
          Thread.Sleep(5000);
          buttonConnect_Click(null, null);
        }
      }
    }

    /// <summary>
    /// Only stored here; DlgLostFocus reads it to decide whether to suspend.
    /// </summary>
    private void cbSuspend_CheckedChanged(object sender, EventArgs e)
    {
      profile.SuspendRefresh = cbSuspend.Checked;
    }

    /// <summary>
    /// On losing focus while connected, and if the profile asks for it, the grid is disabled and
    /// the icon swapped; GainedFocus undoes both.
    /// </summary>
    private void DlgLostFocus(object sender, EventArgs e)
    {
      if (profile.SuspendRefresh && !suspended && (simconnect != null))
      {
        dataGridView1.Enabled = false;
        suspended = true;
        pictureBox1.Image = Resources.arkearth_fix;
      }
    }

    private void GainedFocus(object sender, EventArgs e)
    {
      if (suspended && (simconnect != null))
      {
        dataGridView1.Enabled = true;
        suspended = false;
        pictureBox1.Image = Resources.arkearth_e0;
      }
    }

    /// <summary>
    /// Turning fill-in AI off while connected forces a reconnect after 1 s; in every other case
    /// removedAi is cleared instead.
    /// </summary>
    private void cbAllowFillIn_Click(object sender, EventArgs e)
    {
      profile.AllowArtificialAi = cbAllowFillIn.Checked;
      if (!profile.AllowArtificialAi && simconnect != null)
      {
        buttonDisconnect_Click(null, null);
        Thread.Sleep(1000);
        buttonConnect_Click(null, null);
      }
      else
        removedAi.Clear();
    }

    private void bMetar_Click(object sender, EventArgs e)
    {
      if (closestMetar != null)
      {
        var result = MessageBox.Show(closestMetar.raw, "Current NOAA weather report", MessageBoxButtons.OK);
        if (result == DialogResult.OK)
          return;
      }
    }

    /// <summary>
    /// Keeps only the ten newest entries; adding an eleventh drops the oldest, with each entry
    /// stamped as local time plus "." and the milliseconds.
    /// </summary>
    public void AddToCreateLog(string logStr)
    {
      var now = DateTime.Now;
      createdAi.Add(now + "." + now.Millisecond + " : " + logStr);
      while (createdAi.Count > 10)
        createdAi.RemoveAt(0);
    }

    private void cbAutoWeather_Click(object sender, EventArgs e)
    {
      profile.AutoRefreshWeather = cbAutoWeather.Checked;
    }

    /// <summary>
    /// Takes the current UTC time from the HTTP Date header of the TimeUrl response and sets the
    /// simulator's zulu year, day of year, hour and minute; seconds are not set.
    /// </summary>
    private void SetCurrentTime()
    {
      var request = (HttpWebRequest) WebRequest.Create(ServiceAddress.Get("TimeUrl"));

      using (var response = request.GetResponse())
      {
        var onlineDateTime = response.Headers["date"];
        // The header uses the RFC 1123 form, e.g. "Tue, 05 Mar 2019 14:07:09 GMT"; a missing or
        // differently formatted header throws, which bSetTime_Click reports.
        var now = DateTime.ParseExact(onlineDateTime, "ddd, dd MMM yyyy HH:mm:ss 'GMT'",
            CultureInfo.InvariantCulture.DateTimeFormat,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.ZULU_YEAR_SET, (uint) now.Year,
            NOTIFICATION_GROUPS.GROUP_TIME,
            SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        // The simulator takes the day of year, e.g. 5 March in a non-leap year is 64.
        simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.ZULU_DAY_SET, (uint) now.DayOfYear,
            NOTIFICATION_GROUPS.GROUP_TIME,
            SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.ZULU_HOURS_SET, (uint) now.Hour,
            NOTIFICATION_GROUPS.GROUP_TIME,
            SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.ZULU_MINUTES_SET, (uint) now.Minute,
            NOTIFICATION_GROUPS.GROUP_TIME,
            SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
      }
    }

    /// <summary>
    /// Network and parse errors from SetCurrentTime are shown in a message box; nothing happens
    /// while disconnected.
    /// </summary>
    private void bSetTime_Click(object sender, EventArgs e)
    {
      if (simconnect != null)
      {
        try
        {
          SetCurrentTime();
        }
        catch (Exception ex)
        {
          MessageBox.Show("Error setting time: \n<" + ex.Message + ">", "BellaRia", MessageBoxButtons.OK,
            MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }
      }
    }

    private void cbAutoTime_Click(object sender, EventArgs e)
    {
      profile.AutoRefreshTime = cbAutoTime.Checked;
    }

    /// <summary>
    /// Brings the route finder in line with the profile: LIVE mode and STRAIGHT routing stop it,
    /// while COMPLEX and ROUTEFINDER stop a finder of the other kind and start their own if none is
    /// left running.
    /// </summary>
    private void InitRouteFinder()
    {
      var restart = false;
      if (profile.mode == OPERATION_MODE.LIVE)
      {
        if (RouteFinderWindow != null)
        {
          // Stopping only raises the window's _StopMe flag and drops the reference.
          RouteFinderWindow._StopMe = true;
          RouteFinderWindow = null;
        }
      }
      else
      {
        switch (profile.RouteType)
        {
          case ROUTING_TYPE.STRAIGHT:
            if (RouteFinderWindow != null)
            {
              RouteFinderWindow._StopMe = true;
              RouteFinderWindow = null;
            }

            break;
          case ROUTING_TYPE.COMPLEX:
            // A running RouteFinderInternal already suits COMPLEX and is kept, so the restart
            // check below skips it.
            if ((RouteFinderWindow != null) && (RouteFinderWindow is RouteFinderBrowserClient))
            {
              RouteFinderWindow._StopMe = true;
              RouteFinderWindow = null;
            }

            restart = true;
            break;
          case ROUTING_TYPE.ROUTEFINDER:
            if ((RouteFinderWindow != null) && (RouteFinderWindow is RouteFinderInternal))
            {
              RouteFinderWindow._StopMe = true;
              RouteFinderWindow = null;
            }

            restart = true;
            break;
        }
      }

      // A finder of the right kind still running means nothing is started.
      if (restart && (RouteFinderWindow == null))
      {
        // The signal is set before the new thread starts.
        _signal.Set();
        routeFinderThread = new Thread(ThreadProcRouteFinder);
        // The finder is a WinForms window, which needs a single-threaded apartment.
        routeFinderThread.SetApartmentState(ApartmentState.STA);
        routeFinderThread.Start();
      }
    }

    private void ThreadProcRouteFinder()
    {
      // RouteFinderWindow is assigned on this new thread, so right after Start it can still be
      // null on the caller's thread.
      if (profile.RouteType == ROUTING_TYPE.COMPLEX)
        RouteFinderWindow = new RouteFinderInternal();
      if (profile.RouteType == ROUTING_TYPE.ROUTEFINDER)
        RouteFinderWindow = new RouteFinderBrowserClient();
      // Application.Run blocks this thread until the finder window closes; a modal loop would,
      // under Mono, disable the main window of the UI thread as well.
      Application.Run(RouteFinderWindow);
    }

    private void RouteFinderWindow_FormClosed(object sender, FormClosedEventArgs e)
    {
      
    }

    /// <summary>
    ///   Queues a plane for route calculation, or passes it on without a route
    ///   when no route finder is running
    /// </summary>
    public void EnqueueRouteRequest(AiAircraft aiac)
    {
      // Without a route finder the plane goes straight to the result queue.
      if (RouteFinderWindow != null)
        _RouteRequestQueue.Enqueue(aiac);
      else
        _RouteResultQueue.Enqueue(aiac); // Just send without route
    }

    //---------------------------------------------------------
    // Creating AI planes                                            ===========
    //---------------------------------------------------------

    /// <summary>
    ///   Add an AiAircraft to the buffer. The plane will be created in the AI Poll thread.
    ///   Since SC calls cannot be used on another thread, it is necessary to put it on an extra bufffer first.
    /// </summary>
    /// <param name="aiac">The plane to be created/updated</param>
    public void AddToCreateBuffer(AiAircraft aiac)
    {
      // Keyed by icao24, so a newer plane replaces the buffered one; removing first keeps Add from
      // meeting an existing key.
      if (createAiBuffer.ContainsKey(aiac.icao24))
      {
        if (Definitions.logCreates)
          profile.logIt("CreateBufferAdd: RemoveDuplicate " + createAiBuffer[aiac.icao24].icao24 + " " +
                        createAiBuffer[aiac.icao24].callsign);
        createAiBuffer.Remove(aiac.icao24);
      }

      if (Definitions.logCreates)
        profile.logIt("CreateBufferAdd: " + aiac.icao24 + " " + aiac.callsign);
      createAiBuffer.Add(aiac.icao24, aiac);
    }

    /// <summary>
    /// The sender number only appears in the log; a missing icao24 is logged when create logging is
    /// on and otherwise ignored.
    /// </summary>
    public void RemoveFromCreateBuffer(string icao24, int sender)
    {
      if (createAiBuffer.ContainsKey(icao24))
      {
        if (Definitions.logCreates)
          profile.logIt(sender + " RemoveFromCreateBuffer " + createAiBuffer[icao24].icao24 + " " +
                        createAiBuffer[icao24].callsign);
        createAiBuffer.Remove(icao24);
      }
      else
        if (Definitions.logCreates)
          profile.logIt("RemoveFromCreateBuffer: NotFound: " + icao24);
    }

    private void cbAutoRange_Click(object sender, EventArgs e)
    {
      profile.AutoAdjustRange = cbAutoRange.Checked;
    }

    private void cbLowAltLimit_Click(object sender, EventArgs e)
    {
      profile.LowerAltitudeLimit = cbLowAltLimit.Checked;
    }

    private void nudParked_ValueChanged(object sender, EventArgs e)
    {
      profile.ParkingTime = Convert.ToDouble(nudParked.Value);
    }

    /// <summary>
    /// Only a right click opens the routing dialog; when it closes, InitRouteFinder re-applies the
    /// chosen routing type.
    /// </summary>
    private void rbSimAi_MouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        var selectRoutingDialog = new SelectRouting();
        selectRoutingDialog.FormClosed += SelectRoutingDialog_FormClosed;
        selectRoutingDialog.StartPosition = FormStartPosition.CenterParent;
        selectRoutingDialog.ShowDialog(this);
      }
    }

    private void SelectRoutingDialog_FormClosed(object sender, FormClosedEventArgs e)
    {
      InitRouteFinder();
    }

    /// <summary>
    /// Removes every marker object listed in markerIds and places a ground marker at each given
    /// location; this method clears markerIds but does not add the new objects' ids.
    /// </summary>
    internal void ShowMarkers(List<GeoLocation> markers)
    {
      foreach (var m in markerIds)
      {
        simconnect.AIRemoveObject(m, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
      }
      markerIds.Clear();
      foreach (var n in markers)
      {
        var simObjectData = new SIMCONNECT_DATA_INITPOSITION();
        simObjectData.Latitude = n.Latitude;
        simObjectData.Longitude = n.Longitude;
        simObjectData.OnGround = 1;
        simconnect.AICreateSimulatedObject("LWR_PLACEMENT_MARKER", simObjectData, DATA_REQUESTS.MARKER_CREATE);
      }
    }

    /// <summary>
    /// Same as ShowMarkers, but positions come from each node's Point.
    /// </summary>
    internal void ShowNodes(List<Node> markers)
    {
      foreach(var m in markerIds)
      {
        simconnect.AIRemoveObject(m, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
      }
      markerIds.Clear();
      foreach (var n in markers)
      {
        var simObjectData = new SIMCONNECT_DATA_INITPOSITION();
        simObjectData.Latitude = n.Point.Latitude;
        simObjectData.Longitude = n.Point.Longitude;
        simObjectData.OnGround = 1;
        simconnect.AICreateSimulatedObject("LWR_PLACEMENT_MARKER", simObjectData, DATA_REQUESTS.MARKER_CREATE);
      }
    }

    private void bScDisp_Click(object sender, EventArgs e)
    {
      var sSel = new Database.SceneryDisplay();
      sSel.StartPosition = FormStartPosition.CenterParent;
      // Opened modeless, so the main window stays usable.
      sSel.Show();
    }

    private void cbTakeOff_Click(object sender, EventArgs e)
    {
      profile.LiveTakeOff = cbTakeOff.Checked;
    }

    private void cbTaxiIn_Click(object sender, EventArgs e)
    {
      profile.LiveTaxiIn = cbTaxiIn.Checked;
    }

    /// <summary>
    /// A nonzero AGL limit disables the take-off and taxi-in options and zero re-enables them; only
    /// cbTaxiIn's state is checked, so both boxes are assumed to change together.
    /// </summary>
    private void nudAltAgl_ValueChanged(object sender, EventArgs e)
    {
      profile.AglLimit = Convert.ToDouble(nudAltAgl.Value);
      if (profile.AglLimit == 0)
      {
        if (!cbTaxiIn.Enabled)
        {
          cbTakeOff.Enabled = true;
          cbTaxiIn.Enabled = true;
        }
      }
      else
      {
        if (cbTaxiIn.Enabled)
        {
          cbTakeOff.Enabled = false;
          cbTaxiIn.Enabled = false;
        }
      }
    }

    /// <summary>
    /// Exports every cached airport map as one KML file and opens it with the program registered
    /// for that file type.
    /// </summary>
    public void ExportAirportMaps()
    {
      if (kmlHandler == null)
        kmlHandler = new KmlHandler();
      var maps = new List<Map>();
      maps.AddRange(airportMaps.Values);
      var fn = kmlHandler.ExportTaxiMaps(maps);
      Process.Start(fn);
    }

    /// <summary>
    /// Returns the cached map for an ICAO code, generating and caching it on first use; null code
    /// or failed generation returns null, and a failure is not cached, so the next call tries
    /// again.
    /// </summary>
    private Map GetAirportMap(string icao)
    {
      if (icao == null)
        return null;
      Map retVal;
      if (!airportMaps.TryGetValue(icao, out retVal))
      {
        try
        {
          retVal = mapFactory.GenerateMapForIcao(icao);
          airportMaps.Add(icao, retVal);
        }
        catch
        {
          
        }
      }
      return retVal;
    }
  }
}
