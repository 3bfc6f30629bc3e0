/*
 * Loads and rewrites a camera configuration file. ReadCfg splits the file into CameraDefinition
 * blocks and a body of all other lines. It then derives per-category counts and the position of
 * the virtual cockpit among cockpit views. WriteCfg saves a backup and writes the body first and
 * every definition after it, so definitions end up at the end of the file wherever they were read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BellaRia.ConfigFiles
{
    public class CamerasCfg : ConfigFile
    {
        public int maxNum;
        public int beforeVCIndex;
        public int afterVCIndex;
        public bool vcfound;
        public string aiTrafficCamTitle;

        public CamerasCfg() { }

        /// <summary>
        /// Resets the lists and counters, so it can be called again on a new file.
        /// </summary>
        public void ReadCfg(string filename)
        {
            this.fileName = filename;
            this.categories = new List<Category>();
            this.cameraDefinitions = new List<CameraDefinition>();
            this.body = new List<string>();
            maxNum = 0;
            beforeVCIndex = 0;
            afterVCIndex = 0;
            using (StreamReader sr = new StreamReader(filename, Encoding.Default, true))
            {
                string currentLine;
                // currentLine will be null when the StreamReader reaches the end of file
                currentLine = sr.ReadLine();
                while (currentLine != null)
                {
                    // Whole-line comments are kept verbatim in body and are never treated as
                    // section headers.
                    if (currentLine.Trim().StartsWith("//") || currentLine.Trim().StartsWith(";"))
                    {
                        body.Add(currentLine);
                        currentLine = sr.ReadLine();
                    }
                    else
                    {
                        // An inline comment is cut off before matching, so a body line stored this
                        // way loses its comment.
                        if (currentLine.Contains("//"))
                        {
                            currentLine = currentLine.Substring(0, currentLine.IndexOf("//"));
                        }
                        bool read = true;
                        CameraDefinition camdef = null;
                        if (currentLine.ToLower().Contains("cameradefinition"))
                        {
                            // The id is the text after the first dot with brackets removed:
                            // "[CameraDefinition.003]" gives "003", which int.Parse turns into 3
                            // for maxNum. A non-numeric id throws.
                            camdef = new CameraDefinition(currentLine.Replace("[", "").Replace("]", "").Split('.')[1]);
                            camdef.global = true;
                            int itemp = int.Parse(camdef.id);
                            if (itemp > maxNum)
                            {
                                maxNum = itemp;
                            }
                            camdef.AddValue(currentLine);
                            // Consumes lines until the next one containing '['; lines inside a
                            // block are passed to AddValue as read, without comment stripping.
                            while ((currentLine = sr.ReadLine()) != null)
                            {
                                if (currentLine.Contains("["))
                                {
                                    cameraDefinitions.Add(camdef);
                                    // The header line just read stays in currentLine and read is
                                    // cleared, so the outer loop processes it next without reading
                                    // a new line.
                                    read = false;
                                    break;
                                }
                                else
                                {
                                    camdef.AddValue(currentLine);
                                }
                            }
                        }
                        // End of file inside a block: the last definition is added here because no
                        // following header triggered the add.
                        if (currentLine == null)
                        {
                            if (camdef != null) cameraDefinitions.Add(camdef);
                        }
                        // Lines outside definitions, including other section headers, go to body
                        // in order.
                        if (currentLine != null && read)
                        {
                            body.Add(currentLine);
                            currentLine = sr.ReadLine();
                            camdef = null;
                        }
                    }
                }
            }
            // Second pass over the definitions in file order: builds categories and counts cockpit
            // views around the virtual cockpit.
            vcfound = false;
            foreach (CameraDefinition cd in cameraDefinitions)
            {
                if (cd.category != null)
                {
                    Category cat = GetCategory(cd.category);
                    if (cat == null)
                    {
                        cat = new Category(cd.category);
                        categories.Add(cat);
                    }
                    // A new category starts hidden; any definition with an empty or "No" cycle
                    // setting makes it visible.
                    if (cd.cycleHidden == null || cd.cycleHidden == string.Empty || cd.cycleHidden.Equals("No"))
                    {
                        cat.cycleHidden = false;
                    }
                    // Counts cockpit views before and after the virtual cockpit. For Cockpit A,
                    // the virtual cockpit and Cockpit B, A gives before 1. The virtual cockpit
                    // raises it to 2, and its own match then lowers it back to 1. B gives after 1.
                    if (cd.category.Equals("Cockpit"))
                    {
                        if (vcfound)
                        {
                            afterVCIndex++;
                        }
                        else
                        {
                            beforeVCIndex++;
                        }
                    }
                    if (cd.category.Equals("Cockpit"))// cockpit
                    {
                        // The virtual cockpit is matched by a fixed GUID or by its title, quoted
                        // or not.
                        if (cd.guid.Equals("C95EAB58-9E4A-4E2A-A34C-D8D9D948F078") || cd.title.Equals("Virtual Cockpit") || cd.title.Equals("\"Virtual Cockpit\""))
                        {
                            vcfound = true;
                            if (beforeVCIndex > 0) beforeVCIndex--;
                        }
                    }
                    // A second fixed GUID picks the definition whose title is stored as
                    // aiTrafficCamTitle.
                    if (cd.guid.Equals("75A8357E-AB58-4294-9416-90C73FAFDD90"))
                    {
                        aiTrafficCamTitle = cd.title;
                    }
                    // A definition is counted only if its category is visible at this point, so
                    // definitions before the first visible one are skipped: a "Yes" then a "No"
                    // definition give a count of 1.
                    if (!cat.cycleHidden) cat.cameraCount++;
                }
            }
        }

        /// <summary>
        /// Keeps two backups: _orig is created only while neither backup exists, and _CPXBAK is
        /// replaced with the current file on each call.
        /// </summary>
        public void WriteCfg()
        {
            // make a backup first...
            if (File.Exists(fileName + "_CPXBAK"))
            {
                // delete older backup files
                File.Delete(fileName + "_CPXBAK");
            }
            else if (!File.Exists(fileName + "_orig"))
            {
                // keep this for a complete backup
                File.Copy(fileName, fileName + "_orig");
            }
            File.Move(fileName, fileName + "_CPXBAK");
            StreamWriter sw = new StreamWriter(fileName, false, Encoding.Default);
            string prev = "";
            foreach (string st in body)
            {
                sw.WriteLine(st);
                prev = st;
            }
            // Adds one blank line between body and definitions unless the body already ends with
            // an empty line; an empty body adds none because prev starts as "".
            if (prev == null || !prev.Equals(""))
            {
                sw.WriteLine();
            }
            // Each definition's lines come from GetLines and are followed by a blank line.
            foreach (CameraDefinition cd in cameraDefinitions)
            {
                foreach (string s in cd.GetLines())
                {
                    sw.WriteLine(s);
                }
                // space in file to next section
                sw.WriteLine();
            }
            sw.Close();
        }
    }
}
