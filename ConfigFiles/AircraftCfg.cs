/*
 * Loads an aircraft configuration text file, splits it into plain lines and camera sections, and
 * writes it back with edited cameras and an optional new eyepoint. ReadCfg fills body with every
 * line outside a camera section, turns each CameraDefinition section into a CameraDefinition
 * object and counts cameras per category. WriteCfg rebuilds the file from that state and keeps
 * backups. The fields fileName, categories, cameraDefinitions and body come from ConfigFile and
 * are reset by each ReadCfg, so ReadCfg has to run before WriteCfg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace BellaRia.ConfigFiles
{
    public class AircraftCfg : ConfigFile
    {
        /// <summary>
        /// Searched for case-sensitively in each non-comment line outside camera sections to decide
        /// whether the file matches.
        /// </summary>
        public string aircraftName;
        public Boolean eyepointChange;
        public Eyepoint eyepoint;
        /// <summary>
        /// Highest numeric camera id seen by the last ReadCfg, 0 when there is none.
        /// </summary>
        public int maxNum;

        public AircraftCfg(string aircraftName)
        {
            eyepointChange = false;
            this.aircraftName = aircraftName;
        }

        /// <summary>
        /// Returns true only when both a [fltsim. header (any case) and a line containing
        /// aircraftName were found; the lists are filled either way.
        /// </summary>
        public Boolean ReadCfg(string filename)
        {

            fileName = filename;
            categories = new List<Category>();
            cameraDefinitions = new List<CameraDefinition>();
            body = new List<string>();
            Boolean fltsimsection = false;
            Boolean aircraftmatch = false;
            maxNum = 0;

            StreamReader sr = new StreamReader(filename, Encoding.Default, true);
            string line = sr.ReadLine();
            while (line != null)
            {
                if ((line.Trim().StartsWith("//")) || (line.Trim().StartsWith(";")))
                {
                    body.Add(line);
                    line = sr.ReadLine();
                    continue;
                }
                if (!fltsimsection && line.ToLower().Contains("[fltsim."))
                {
                    fltsimsection = true; // we found a fltsim section. if there is not, it is not a valid aircraft.cfg
                }
                if (!aircraftmatch && line.Contains(aircraftName))
                {
                    aircraftmatch = true; // we found an title, that contains the A/C name, so we should be fine...
                }
                // Any line containing "eyepoint" in any case sets the value to the text after its
                // first '='. A later line replaces an earlier one.
                if (line.ToLower().Contains("eyepoint"))
                {
                    eyepoint = new Eyepoint(line.Split('=')[1].Trim());

                }
                Boolean isCameraDefinition = true;
                CameraDefinition currentDefinition = null;

                // Example: "[CameraDefinition.003]" gives id "003", parsed as 3, which raises
                // maxNum to 3 if it was lower.
                if (line.ToLower().Contains("cameradefinition"))
                {
                    string sect = line.Replace("[", "").Replace("]", "");
                    currentDefinition = new CameraDefinition(sect.Split('.')[1]);
                    int currentNum = int.Parse(currentDefinition.id);
                    if (currentNum > maxNum)
                    {
                        maxNum = currentNum;
                    }

                    currentDefinition.AddValue(line);
                    // The line containing '[' that ends the section stays in line. The next pass
                    // of the outer loop examines it instead of reading again, and clearing
                    // isCameraDefinition keeps it out of body here.
                    while ((line = sr.ReadLine()) != null)
                    {

                        if (line.Contains("["))
                        {
                            cameraDefinitions.Add(currentDefinition);
                            isCameraDefinition = false;
                            break;
                        }

                        if (line.Contains("//"))
                        {
                            line = line.Substring(0, line.IndexOf("//"));
                        }

                        currentDefinition.AddValue(line);
                    }
                }
                // End of file inside a camera section; without this the last definition would be
                // dropped.
                if (line == null)
                {
                    if (currentDefinition != null)
                        cameraDefinitions.Add(currentDefinition);
                }

                if ((line != null) && isCameraDefinition)
                {
                    body.Add(line);
                    line = sr.ReadLine();
                    currentDefinition = null;
                }

                continue;
            }
            sr.Close();


            // Gehe alle Kameradefinitionen durch und lege die Kategorie-Objekte an.
            // Die Zwischenobjekte bilden die Liste der Kategorien 
            foreach (CameraDefinition cd in cameraDefinitions)
            {

                // Example: cameras in Cockpit, Cockpit and Outside give two Category objects with
                // cameraCount 2 and 1. A category's cycleHidden is only cleared here, when one of
                // its cameras has no CycleHidden value or exactly "no".
                if (cd.category != null)
                {
                    Category cgory = GetCategory(cd.category);
                    if (cgory == null)
                    {
                        cgory = new Category(cd.category);
                        categories.Add(cgory);
                    };
                    if ((cd.cycleHidden == null) || (cd.cycleHidden == string.Empty) || (cd.cycleHidden.Equals("no")))
                    {
                        cgory.cycleHidden = false;
                    }
                    cgory.cameraCount++;

                }
            }


            return (fltsimsection && aircraftmatch);
        }

        /// <summary>
        /// The file as it was before this write ends up in fileName_CPXBAK. fileName_orig is made
        /// only on a write with no _CPXBAK present and is never overwritten. An old _CPXBAK is
        /// deleted first because File.Move throws when the target exists.
        /// </summary>
        public void WriteCfg()
        {

            // Wenn es bereits ein Original-Backup gibt, lösche dieses.
            // In diesem Falle wird dann der Status nach dem Einlesen gesichert, aber nicht vor dem Wiederherstellen
            string fn = fileName + "_CPXBAK";
            if (File.Exists(fn))
            {
                File.Delete(fileName + "_CPXBAK");
            }
            else // Wenn es aber noch nicht existiert, sicher wenigstens die echte Original-Datei
            {
                if (!File.Exists(fileName + "_orig"))
                    File.Copy(fileName, fileName + "_orig");
            }
            File.Move(fileName, fileName + "_CPXBAK");
            StreamWriter sw = new StreamWriter(fileName, false, Encoding.Default);
            string line = "";
            foreach (string p in body)
            {
                if ((!p.Trim().StartsWith("//")) && p.ToLower().Contains("eyepoint") && this.eyepointChange)
                {
                    sw.WriteLine("//" + p);
                    sw.WriteLine("eyepoint = " + eyepoint.GetXyzString());
                }
                else
                {
                    sw.WriteLine(p);
                }
                line = p;
            }
            // line holds the last body line. A blank separator is added unless that line is empty
            // or body had no lines.
            if (line == null || !line.Equals(""))
            {
                sw.WriteLine(); // make sure, we have a line feed at the end...
            }

            // Cameras are always written after all other lines, rebuilt from their fields by
            // GetLines, so text kept only in their original lines is not written.
            foreach (CameraDefinition cd in cameraDefinitions)
            {

                foreach (string line2 in cd.GetLines())
                {
                    sw.WriteLine(line2);
                }

                sw.WriteLine();
            }
            sw.Close();

        }
    }
}
