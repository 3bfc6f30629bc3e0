/*
 * Loads a camera configuration file and later writes it back. ReadCfg splits the file into camera
 * definition blocks and a body holding all other lines. It then groups the definitions into
 * categories and counts cockpit cameras before and after the virtual cockpit. WriteCfg writes the
 * body first and all definitions after it, so definitions end up at the end of the file. ReadCfg
 * must run before WriteCfg, since it sets fileName, body and cameraDefinitions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BellaRia.ConfigFiles
{
    public class CamerasCfg : ConfigFile
    {
        /// <summary>
        /// Highest numeric camera id found in the definition headers.
        /// </summary>
        public int maxNum;
        /// <summary>
        /// Cockpit cameras seen before the virtual cockpit camera is found, not counting that
        /// camera.
        /// </summary>
        public int beforeVCIndex;
        /// <summary>
        /// Cockpit cameras seen after the virtual cockpit camera.
        /// </summary>
        public int afterVCIndex;
        public bool vcfound;
        public string aiTrafficCamTitle;

        public CamerasCfg()
        {
        }

        public void ReadCfg(String filename)
        {
            // All state is reset, so calling ReadCfg again replaces the previous contents.
            fileName = filename;
            categories = new List<Category>();
            cameraDefinitions = new List<CameraDefinition>();
            body = new List<String>();
            maxNum = 0;
            beforeVCIndex = 0;
            afterVCIndex = 0;

            StreamReader sr = new StreamReader(filename, System.Text.Encoding.Default, true);
            String line = sr.ReadLine();
            while (line != null)
            {
                // comment, therefore out of scope
                if (line.Trim().StartsWith("//") || line.Trim().StartsWith(";"))
                {
                    body.Add(line);
                    line = sr.ReadLine();
                    continue;
                }

                // now find definitions
                if (line.Contains("//"))
                {
                    // An inline "//" comment is removed from the line and is lost when the file is
                    // written back.
                    line = line.Substring(0, line.IndexOf("//"));
                }
                bool readNextLine = true;
                CameraDefinition camera = null;
                if (line.ToLower().Contains("cameradefinition"))
                {
                    // The brackets are removed and the text after the first '.' is taken as the
                    // id; a header without a '.' throws, and an id that is not an integer makes
                    // Int32.Parse throw.
                    String name = line.Replace("[", "").Replace("]", "");
                    camera = new CameraDefinition(name.Split('.')[1]);
                    camera.global = true;
                    int num = Int32.Parse(camera.id);
                    if (num > maxNum)
                    {
                        maxNum = num;
                    }
                    camera.AddValue(line);
                    // Every following line belongs to this camera until a line containing '['.
                    while ((line = sr.ReadLine()) != null)
                    {
                        // if new camera beginns, stop
                        if (line.Contains("["))
                        {
                            cameraDefinitions.Add(camera);
                            // The '[' line stays in line and is not re-read, so the outer loop
                            // examines it next; this lets definitions that follow one another each
                            // start correctly.
                            readNextLine = false;
                            break;
                        }
                        else
                        {
                            camera.AddValue(line);
                        }
                    }
                }
                // A definition that runs to the end of the file has no closing '[' line and is
                // added here.
                if (line == null && camera != null)
                {
                    cameraDefinitions.Add(camera);
                }

                // else just insert line into body
                if (line != null && readNextLine)
                {
                    body.Add(line);
                    line = sr.ReadLine();
                    camera = null;
                }
            }
            sr.Close();

            vcfound = false;
            foreach (CameraDefinition def in cameraDefinitions)
            {
                // Definitions without a category take part in no category or cockpit counting.
                if (def.category == null)
                {
                    continue;
                }
                // build categories for easier multiplayer settings configuration
                Category cat = GetCategory(def.category);
                if (cat == null)
                {
                    cat = new Category(def.category);
                    categories.Add(cat);
                }
                // A new category starts with cycleHidden true; it becomes false for good once any
                // of its cameras has an empty, missing or "No" value.
                if (def.cycleHidden == null || def.cycleHidden == String.Empty || def.cycleHidden.Equals("No"))
                {
                    cat.cycleHidden = false;
                }

                // try to find VC for allowing VC multiplayer seats
                if (def.category.Equals("Cockpit"))
                {
                    // Example with the cockpit cameras A, B, the virtual cockpit and C in that
                    // order: A, B and the virtual cockpit raise beforeVCIndex to 3, C raises
                    // afterVCIndex to 1.
                    if (vcfound)
                    {
                        afterVCIndex = afterVCIndex + 1;
                    }
                    else
                    {
                        beforeVCIndex = beforeVCIndex + 1;
                    }
                }
                if (def.category.Equals("Cockpit")
                    && (def.guid.Equals("C95EAB58-9E4A-4E2A-A34C-D8D9D948F078")
                        || def.title.Equals("Virtual Cockpit")
                        || def.title.Equals("\"Virtual Cockpit\"")))
                {
                    // Continuing the example, finding the virtual cockpit lowers beforeVCIndex
                    // from 3 to 2, so it counts only A and B.
                    vcfound = true;
                    // VC should come last
                    if (beforeVCIndex > 0) beforeVCIndex--;
                }

                // LL:TRAFFIC - localize for AI traffic camera switching
                if (def.guid.Equals("75A8357E-AB58-4294-9416-90C73FAFDD90"))
                {
                    aiTrafficCamTitle = def.title;
                }

                // A camera is counted only once its category's cycleHidden is false, so cameras
                // listed before the category's first non-hidden camera are not counted.
                cat.cameraCount = cat.cameraCount + (cat.cycleHidden ? 0 : 1);
            }
        }

        /// <summary>
        /// Backs up the current file, then rewrites it from body followed by every camera
        /// definition, each block ending in a blank line.
        /// </summary>
        public void WriteCfg()
        {
            // On the first write no backup exists, so an "_orig" copy is made once; on later
            // writes the previous backup is deleted and replaced.
            String backupName = fileName + "_CPXBAK";
            // if a backup already exists, it gets deleted
            if (File.Exists(backupName))
            {
                File.Delete(fileName + "_CPXBAK");
            }
            // otherwise, there should be kept original
            else
            {
                if (!File.Exists(fileName + "_orig")) File.Copy(fileName, fileName + "_orig");
            }
            // create new backup
            File.Move(fileName, fileName + "_CPXBAK");

            StreamWriter sw = new StreamWriter(fileName, false, System.Text.Encoding.Default);
            String lastLine = "";
            foreach (String bodyLine in body)
            {
                sw.WriteLine(bodyLine);
                lastLine = bodyLine;
            }
            // Adds a blank line between the body and the definitions unless the body already ends
            // with one; an empty body adds none.
            if (lastLine == null || !lastLine.Equals(""))
            {
                sw.WriteLine();
            }
            foreach (CameraDefinition def in cameraDefinitions)
            {
                foreach (String line in def.GetLines())
                {
                    sw.WriteLine(line);
                }
                sw.WriteLine();
            }
            sw.Close();
        }
    }
}
