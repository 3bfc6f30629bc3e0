/*
 * Reads an aircraft configuration file line by line and turns each [CameraDefinition.N] section
 * into a CameraDefinition. Every other line is kept verbatim in body. The parsed cameras are then
 * counted per category. ReadCfg must run before WriteCfg, because WriteCfg reuses the fileName,
 * body and cameraDefinitions that ReadCfg fills. WriteCfg rotates the backups, writes body back
 * (optionally swapping the eyepoint line for the edited value) and then appends every camera
 * section at the end, so a camera section that sat between other sections moves to the bottom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;


namespace BellaRia.ConfigFiles {
    public class AircraftCfg : ConfigFile {
        public string aircraftName;
        /// <summary>
        /// When true, WriteCfg comments out each uncommented eyepoint line and writes the current
        /// eyepoint value below it.
        /// </summary>
        public bool eyepointChange = false;
        public Eyepoint eyepoint;
        /// <summary>
        /// Highest numeric camera id seen by the last ReadCfg; it is reset to 0 on every read.
        /// </summary>
        public int maxNum = 0;

        public AircraftCfg(string aircraftName) : base() {
            this.aircraftName = aircraftName;
        }

        /// <summary>
        /// Returns true only when some line contained an [fltsim. header and some line contained
        /// aircraftName; cameras are parsed either way.
        /// </summary>
        public bool ReadCfg(string filename) {
            fileName = filename;
            categories = new List<Category>();
            cameraDefinitions = new List<CameraDefinition>();
            body = new List<string>();
            bool isFltSection = false;
            bool isAircraftSection = false;
            maxNum = 0;
            StreamReader sr = new StreamReader(filename, Encoding.Default, true);
            string line = sr.ReadLine();
            while (line != null)
            {
                // Whole-line comments go to body untouched and skip every check below, so a
                // commented-out camera header or eyepoint is never parsed.
                if (line.Trim().StartsWith("//") || line.Trim().StartsWith(";")) {
                    body.Add(line);
                    line = sr.ReadLine();
                    continue;
                }
                if (!isFltSection) {
                    if (line.ToLower().Contains("[fltsim.")) {
                        isFltSection = true;
                    }
                }
                if (!isAircraftSection) {
                    if (line.Contains(aircraftName)) { //contains!
                        isAircraftSection = true;
                    }
                }
                // Any uncommented line containing eyepoint, in any case, replaces the previous
                // value, so the last such line wins; the value is the text after the first '='.
                if (line.ToLower().Contains("eyepoint")) {
                    eyepoint = new Eyepoint(line.Split('=')[1].Trim());

                }
                bool addBody = true;
                CameraDefinition cameraDefinition = null;
                if (line.ToLower().Contains("cameradefinition")) {
                    // The id is the text after the first dot once the brackets are removed:
                    // [CameraDefinition.003] gives "003", which int.Parse turns into 3 for maxNum.
                    cameraDefinition = new CameraDefinition(line.Replace("[", "").Replace("]", "").Split('.')[1]);
                    int number = int.Parse(cameraDefinition.id);
                    if (number > maxNum) {
                        maxNum = number;
                    }
                    cameraDefinition.AddValue(line);
                    while ((line = sr.ReadLine()) != null) {
                        // Any line with a bracket ends the section. Clearing addBody keeps that
                        // header in line, so the outer loop handles it without reading ahead and
                        // back-to-back camera sections are each parsed.
                        if (line.Contains("[")) {  //new CameraDefinition or something else...
                            cameraDefinitions.Add(cameraDefinition);
                            addBody = false;
                            break;
                        }
                        // Inline comments are cut off, so a line that is wholly a comment reaches
                        // AddValue as an empty string.
                        if (line.Contains("//")) {
                            line = line.Substring(0, line.IndexOf("//"));
                        }
                        cameraDefinition.AddValue(line);
                    }
                }

                // End of file was reached inside a camera section; without this the last camera
                // would be lost.
                if (line == null && cameraDefinition != null) { //last camera
                    cameraDefinitions.Add(cameraDefinition);
                }
                if ((line != null) && addBody) {
                    body.Add(line);
                    line = sr.ReadLine();
                    cameraDefinition = null;
                }
            }
            sr.Close();
            foreach (CameraDefinition c in cameraDefinitions) {
                if (c.category != null) {
                    Category cat = GetCategory(c.category);
                    if (cat == null) {
                        cat = new Category(c.category);
                        this.categories.Add(cat);
                    }
                    // A category is marked not cycle-hidden as soon as one of its cameras has
                    // CycleHidden missing, empty or No.
                    if (c.cycleHidden == null || c.cycleHidden == string.Empty || c.cycleHidden.Equals("no", StringComparison.OrdinalIgnoreCase)) {
                        cat.cycleHidden = false;
                    }
                    cat.cameraCount++;
                }
            }
            return isFltSection && isAircraftSection;
        }



        public void WriteCfg() {
            // On the first write the file is copied to _orig and then moved to _CPXBAK. Later
            // writes delete the old _CPXBAK and move the current file there, so _orig keeps the
            // first version seen.
            if (File.Exists(fileName + "_CPXBAK")) { // CPX Backup_01
                File.Delete(fileName + "_CPXBAK");
            } else if (!File.Exists(fileName + "_orig")) { //Backup_01
                File.Copy(fileName, fileName + "_orig"); // Backup_01
            }
            File.Move(fileName, fileName + "_CPXBAK"); //Modified Backup_01
            StreamWriter sw = new StreamWriter(fileName, false, Encoding.Default);
            string last = "";

            foreach (string line in body) {
                if (!line.Trim().StartsWith("//") && line.ToLower().Contains("eyepoint") && eyepointChange) {
                    sw.WriteLine("//" + line);
                    sw.WriteLine("eyepoint = " + eyepoint.GetXyzString());
                } else {
                    sw.WriteLine(line);
                }
                last = line;
            }
            // Adds a blank separator before the camera sections unless body already ends with one;
            // an empty body leaves last as "" and adds none.
            if (last == null || !last.Equals("")) {
                sw.WriteLine();
            }
            // Each section is regenerated from the camera's fields through GetLines, not from the
            // raw lines it was read from.
            foreach (CameraDefinition c in cameraDefinitions) {
                foreach (string line in c.GetLines()) {
                    sw.WriteLine(line);
                }
                sw.WriteLine();
            }

            sw.Close();
        }
    }
}
