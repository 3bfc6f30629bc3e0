/*
 * Scans the SimObjects folders of an FSX install for aircraft liveries and shows them in a
 * WinForms tree view. The constructor keeps the tree and the progress bar and looks up the
 * install. Scan then asks the Simulator for the folders, walks each one recursively and collects a
 * Livery for every [fltsim section whose texture folder exists; after that it sorts the list and
 * fills the tree. ApplyFilter only rebuilds the tree from the list that Scan produced, so Scan
 * must have run first. The tree has three levels: category nodes, then aircraft folder nodes, then
 * one leaf per livery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace BellaRia
{

    /// <summary>
    /// Finds simObjects in the simObjects.cfg file
    /// </summary>
    public class SimObjectFinder
    {
        /// <summary>
        /// Null when no FSX install was found; Scan then finds no folders and leaves the tree
        /// empty.
        /// </summary>
        private Simulator mySim;
        /// <summary>
        /// Shared Definitions instance, used here only to log texture path errors.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// Null until Scan runs; each call of Scan replaces it with a new list.
        /// </summary>
        public List<Livery> liveryData;
        private TreeView treeView1;
        private ProgressBar progressBar1;

        public SimObjectFinder(TreeView treeView, ProgressBar progressBar)
        {
            treeView1 = treeView;
            progressBar1 = progressBar;
            ActivateSim();
        }

        /// <summary>
        /// This function scans for all livery titles
        /// </summary>
        private void ScanDirsRecursive(DirectoryInfo startPath)
        {
            string[] subdirs = null;

            // A folder that holds aircraft.cfg, or failing that sim.cfg, is treated as one
            // aircraft and is not searched any deeper.
            string sim = startPath.FullName + Path.DirectorySeparatorChar + "aircraft.cfg"; //die aircraft.cfg des fliegers
            if (!File.Exists(sim))
            {
                sim = startPath.FullName + Path.DirectorySeparatorChar + "sim.cfg"; //die sim.cfg des fliegers (fsx?)
            }

            if (File.Exists(sim))
            {
                // Makes the loop below run once, on this folder itself, so one loop serves both
                // the aircraft case and the plain-folder case.
                subdirs = new string[1] { startPath.FullName }; //Wenn die aircraft.cfg existiert, ist man in einem Flugzeug-Verzeichnis
            }
            else
            {
                try
                {
                    // A folder that cannot be listed, for example for lack of access, silently
                    // ends this branch of the scan.
                    subdirs = System.IO.Directory.GetDirectories(startPath.FullName);
                }
                catch
                {
                    return;
                }
            }
            // With no subfolders count is 0, but then the loop body that divides by it never runs.
            int count = subdirs.Length;
            int number = 0;

            progressBar1.Step = 1;

            foreach (string subdir in subdirs)
            {
                DirectoryInfo subDirInfo = new DirectoryInfo(subdir);

                // Shows the share of this level's folders that is done: with 3 folders the bar
                // reads 33, 66 and 100, and a recursive call overwrites it with its own level's
                // share.
                progressBar1.Value = 100 * ++number / count;
                // sim belongs to startPath, not to subdir, so this is true only in the
                // single-entry aircraft case; otherwise each subfolder is scanned recursively.
                if (File.Exists(sim))
                {
                    // Read with the system default code page unless the file starts with a byte
                    // order mark.
                    System.IO.StreamReader file = new System.IO.StreamReader(sim, System.Text.Encoding.Default, true);
                    string line;
                    List<string> alllines = new List<string>();

                    while ((line = file.ReadLine()) != null)
                    {
                        alllines.Add(line);
                    }

                    Livery modell = null;
                    foreach (string eintrag in alllines)
                    {
                        // Blank lines neither end a section nor reach the livery data.
                        if (eintrag.Trim().Length != 0)
                        {
                            //fliegerentry beenden??
                            if (modell != null && eintrag.StartsWith("["))
                            {
                                if (modell.textureName != null)
                                {
                                    // A texture value of Blue gives the folder texture.Blue; an
                                    // empty value gives plain texture.
                                    string texturname = "texture";
                                    if (modell.textureName.Length > 0)
                                    {
                                        texturname += "." + modell.textureName;
                                    }
                                    try
                                    {
                                        texturname = Path.Combine(modell.aircraftdir.FullName, texturname); //Fehler: illegal characters in path bei einem Flugzeug, daher try

                                        if (Directory.Exists(texturname))
                                        {
                                            liveryData.Add(modell); //(Flugzeuginfo i in Flugzeuginfo.cs) wird zur Liste hinzugefügt    
                                        }

                                    }
                                    catch
                                    {

                                        // Path.Combine throws on illegal path characters; the
                                        // livery is then logged and dropped.
                                        profile.logIt("Path error with texture <" + texturname + ">");
                                    }

                                }
                                modell = null;
                            }

                            // Only [fltsim headers open a livery, matched case-insensitively and
                            // by prefix; lines under other sections are ignored, because modell is
                            // null there.
                            if (eintrag.ToLower().StartsWith("[fltsim"))
                            {
                                // The Livery is built from the aircraft folder, and its path also
                                // anchors the texture lookup.
                                modell = new Livery(subDirInfo);
                            }

                            // Lines that start with // are treated as comments and left out; the
                            // header line itself is kept in acdata.
                            if (modell != null && !eintrag.StartsWith("//"))
                            {
                                modell.acdata.Add(eintrag.Trim());

                                // Keys match by prefix on the trimmed lower-case line, and the
                                // value is everything after the first =, so title=A=B yields A=B.
                                if (eintrag.ToLower().Trim().StartsWith("title"))
                                {
                                    modell.title = eintrag.Substring(eintrag.IndexOf("=") + 1).Trim();
                                }

                                if (eintrag.ToLower().Trim().StartsWith("texture"))
                                {
                                    // Quotes are stripped from the texture, panel, thumbnail and
                                    // variation values, but not from the title.
                                    modell.textureName = eintrag.Substring(eintrag.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }

                                if (eintrag.ToLower().Trim().StartsWith("panel"))
                                {
                                    modell.panelName = eintrag.Substring(eintrag.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                                //ui_thumbnailfile:
                                if (eintrag.ToLower().Trim().StartsWith("ui_thumbnailfile"))
                                {
                                    modell.thumbnailName = eintrag.Substring(eintrag.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }

                                if (eintrag.ToLower().Trim().StartsWith("ui_variation"))
                                {
                                    modell.uiVariation = eintrag.Substring(eintrag.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                            }

                        }
                    }

                    //=> copied from above:

                    if (modell != null)
                    {
                        // No header follows the last livery of the file, so it is finished here
                        // with the same texture check.
                        if (modell.textureName != null)
                        {
                            string texturname = "texture";
                            if (modell.textureName.Length > 0)
                            {
                                texturname += "." + modell.textureName;
                            }
                            try
                            {
                                texturname = Path.Combine(modell.aircraftdir.FullName, texturname); //Fehler: illegal characters in path bei einem Flugzeug, daher try

                                if (Directory.Exists(texturname))
                                {
                                    liveryData.Add(modell); //(Flugzeuginfo i in Flugzeuginfo.cs) wird zur Liste hinzugefügt    
                                }

                            }
                            catch
                            {

                                profile.logIt("Path error with texture <" + texturname + ">");
                            }

                        }

                        modell = null;
                    }



                }
                else
                {
                    // A folder that is not an aircraft is searched one level deeper, and each
                    // subfolder gets its own recursive call.
                    ScanDirsRecursive(subDirInfo);
                }
            }
        }


        public void Scan()
        {  
            //Läuft alle Ordner in der simobjects.cfg durch (Zumeist sind das MSFSLegacy und Airplanes)
            List<string> localPaths = new List<string>();

            // Without a simulator, localPaths stays empty and the tree ends up empty.
            if (mySim != null)
            {
                mySim.GetSimObjectsPaths(localPaths);
            }

            liveryData = new List<Livery>();
            foreach (string path in localPaths)
            { 
                ScanDirsRecursive(new DirectoryInfo(path));
            }
            // Sort relies on Livery's own comparison.
            liveryData.Sort();

            //fill the tree view
            AddLiveriesToTreeList(null);

            //expand first node
            if (treeView1.Nodes.Count > 0)
            {
                // Only the first category node is expanded; the others stay collapsed.
                treeView1.Nodes[0].Expand();
            }
        }

        /// <summary>
        /// Works on liveryData from an earlier Scan and does not read the disk again.
        /// </summary>
        public void ApplyFilter(String filterText)
        {
            //fill the tree view
            AddLiveriesToTreeList(filterText);


            //expand first node
            if (treeView1.Nodes.Count > 0)
            {
                treeView1.Nodes[0].Expand();
            }
        }
        /// <summary>
        /// Same FSX lookup as in SceneryFinder: FSX.cfg must exist in the roaming folder, and the
        /// registry must name an existing install folder.
        /// </summary>
        private void ActivateSim()
        {
            string p3dConfigFile = System.IO.Path.Combine(
                System.IO.Path.Combine(
                    System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "Microsoft"
                    ), "FSX"
                ), "FSX.cfg"
            );

            //Microsoft FSX
            if (File.Exists(p3dConfigFile))
            {

                // The 32-bit registry view is requested explicitly, whatever the bitness of this
                // process.
                Microsoft.Win32.RegistryKey materialKey64 = Microsoft.Win32.RegistryKey.OpenBaseKey(
                    Microsoft.Win32.RegistryHive.LocalMachine,
                    Microsoft.Win32.RegistryView.Registry32
                );
                materialKey64 = materialKey64.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft Games\Flight Simulator\10.0");

                object p = null;
                if (materialKey64 != null)
                {
                    p = materialKey64.GetValue("SetupPath", null);
                    //try again
                    if (p == null)
                    {
                        p = materialKey64.GetValue("install_path", null);
                    }
                }


                if ((p != null) && System.IO.Directory.Exists(p.ToString()))
                {
                    // The FSX.cfg path becomes the simulator's config file, which is later
                    // searched for SimObjectPaths entries.
                    mySim = new Simulator(SIMULATOR.FSX, p.ToString(), p3dConfigFile);
                }
            }
        }


        //add all found liveries to the treeview in the UI
        private void AddLiveriesToTreeList(String filter)
        {
            // The tree is rebuilt from scratch each time, so a change of filter leaves no stale
            // nodes.
            treeView1.Nodes.Clear();
            foreach (Livery livery in liveryData)
            {
                // Scan passes a null filter; Livery.ApplyFilter decides what null and any other
                // value let through.
                if (livery.ApplyFilter(filter))
                {
                    bool found = false;
                    // Category nodes are found by an exact text match with categoryDir, then
                    // aircraft nodes inside them by the aircraft folder name.
                    foreach (TreeNode node1 in treeView1.Nodes)
                    {
                        if (node1.Text.Equals(livery.categoryDir))
                        {

                            found = true;
                            bool found2 = false;
                            foreach (TreeNode node2 in node1.Nodes)
                            {
                                if (node2.Text.Equals(livery.aircraftdir.Name))
                                {
                                    // The leaf text joins title and variation: title A with
                                    // variation Red gives A | Red.
                                    node2.Nodes.Add(new TreeNode(livery.title + " | " + livery.uiVariation));
                                    found2 = true;
                                }
                            }
                            if (!found2)
                            {
                                TreeNode aircraftNode = new TreeNode(livery.aircraftdir.Name);
                                aircraftNode.Nodes.Add(new TreeNode(livery.title + " | " + livery.uiVariation));
                                node1.Nodes.Add(aircraftNode);
                            }
                        }
                    }
                    // A new category gets its aircraft node and first leaf in one step.
                    if (!found)
                    {
                        TreeNode aircraftNode = new TreeNode(livery.aircraftdir.Name);
                        aircraftNode.Nodes.Add(new TreeNode(livery.title + " | " + livery.uiVariation));
                        TreeNode categoryNode = new TreeNode(livery.categoryDir);
                        categoryNode.Nodes.Add(aircraftNode);
                        treeView1.Nodes.Add(categoryNode);
                    }
                }
            }
        }

    }//end Finder
}
