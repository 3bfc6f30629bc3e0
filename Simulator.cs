/*
 * Holds the install folder and config files of one flight simulator and gathers the folders in
 * which it keeps SimObjects. GetSimObjectsPaths is the entry point. For the Prepar3D versions it
 * first loads the user and ProgramData add-ons.cfg and the ProgramData simobjects.cfg through
 * AddOnConfig. It then appends, in this order, the paths registered through
 * AddLocalSimObjectsPath, the SimObjectPaths lines from the [Main] section of the simulator config
 * file, and the paths from the three add-on configs. For FSX the add-on configs stay null, so only
 * the first two sources apply; relative paths resolve against SimDirectory, or against the package
 * folder for add-on.xml components.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BellaRia
{
    /// <summary>
    /// This calls bundles all informatino about the flightsimulator.
    /// </summary>
    public class Simulator
    {

        /// <summary>
        /// Decides in GetSimObjectsPaths which Prepar3D folders, if any, are read.
        /// </summary>
        private SIMULATOR type; //type of the flight simulator
        public String SimDirectory; //install path
        /// <summary>
        /// Set only by the five-argument constructor; null otherwise.
        /// </summary>
        public String ProgramDataFolder;    //path to ProgramData folder
        public String AppDataRoamingFolder; //path to AppData folder

        /// <summary>
        /// Created in both constructors, but read only when GetSimObjectsPaths runs.
        /// </summary>
        public ConfigFile simConfigFile = null;
        public AddOnConfig objectsConfigFile = null;
        /// <summary>
        /// Created on each call of GetSimObjectsPaths for Prepar3D, and null for FSX.
        /// </summary>
        public AddOnConfig discoveredAddons = null;
        public AddOnConfig installedAddons = null;


        /// <summary>
        /// Leaves both data folder fields null.
        /// </summary>
        public Simulator(SIMULATOR type, String installPath, String configFile)
        {
            this.SimDirectory = installPath;
            this.simConfigFile = new ConfigFile(configFile);
            this.type = type;
        }

        public Simulator(SIMULATOR type, String installPath, String programDataPath, String appDataPath, String configFile)
        {
            this.SimDirectory = installPath;
            this.simConfigFile = new ConfigFile(configFile);
            this.ProgramDataFolder = programDataPath;
            this.AppDataRoamingFolder = appDataPath;
            this.type = type;
        }

        //this function reads all subdirectories from the simobject.cfg file of the simulator
        public void GetSimObjectsPaths(List<string> retList)
        {

            //do some magic, when install is P3Dv2, in order to get the simobjects.cfg path
            if (type == SIMULATOR.P3D_V2)
            {
                //read discoveredAddons
                string filename = Path.Combine(
                        Path.Combine(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                "Lockheed Martin"
                            ), "Prepar3D v2"
                        ), "add-ons.cfg"
                    );
                // Each call replaces these objects, so their contents reflect the files as they
                // are at the time of the call.
                discoveredAddons = new AddOnConfig(
                    filename,
                    GetEncoding(filename)
                );

                string progData = Path.Combine(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Lockheed Martin"
                            ), "Prepar3D v2"
                        );

                filename = Path.Combine(progData, "add-ons.cfg");

                //read installedAddons
                installedAddons = new AddOnConfig(
                    filename,
                    GetEncoding(filename)
                );

                // simobjects.cfg is loaded through AddOnConfig in the same way as the add-ons.cfg
                // files.
                filename = Path.Combine(progData, "simobjects.cfg");

                //read objectsConfig
                objectsConfigFile = new AddOnConfig(
                    filename,
                    GetEncoding(filename)
                );

            }

            // The v3 and v4 branches differ from the v2 branch only in the folder name.
            if (type == SIMULATOR.P3D_V3)
            {
                //read discoveredAddons
                string filename = Path.Combine(
                        Path.Combine(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                "Lockheed Martin"
                            ), "Prepar3D v3"
                        ), "add-ons.cfg"
                    );
                discoveredAddons = new AddOnConfig(
                    filename,
                    GetEncoding(filename)
                );

                string progData = Path.Combine(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Lockheed Martin"
                            ), "Prepar3D v3"
                        );

                filename = Path.Combine(progData, "add-ons.cfg");

                //read installedAddons
                installedAddons = new AddOnConfig(
                    filename,
                    GetEncoding(filename)
                );

                filename = Path.Combine(progData, "simobjects.cfg");

                //read objectsConfig
                objectsConfigFile = new AddOnConfig(
                    filename,
                    GetEncoding(filename)
                );
            }

            if (type == SIMULATOR.P3D_V4)
            {
                //read discoveredAddons
                string filename = Path.Combine(
                        Path.Combine(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                "Lockheed Martin"
                            ), "Prepar3D v4"
                        ), "add-ons.cfg"
                    );
                discoveredAddons = new AddOnConfig(
                    filename,
                    GetEncoding(filename)
                );

                string progData = Path.Combine(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Lockheed Martin"
                            ), "Prepar3D v4"
                        );

                filename = Path.Combine(progData, "add-ons.cfg");

                //read installedAddons
                installedAddons = new AddOnConfig(
                    filename,
                    GetEncoding(filename)
                );

                filename = Path.Combine(progData, "simobjects.cfg");

                //read objectsConfig
                objectsConfigFile = new AddOnConfig(
                    filename,
                    GetEncoding(filename)
                );
            }

            // retList is appended to and never cleared here; nothing removes duplicates, so a
            // folder named by two sources appears twice.
            retList.AddRange(localPaths);
            AddPathsFromConfigFile(retList); //e.g. fs9
            AddPathsFromAddonCfg(objectsConfigFile, retList);
            AddPathsFromAddonCfg(discoveredAddons, retList);
            AddPathsFromAddonCfg(installedAddons, retList);

        }


        //ignore duplicate simObjectsPaths
        List<string> localPaths = new List<string>();

        //add a simobject path found
        public void AddLocalSimObjectsPath(string subdir)
        {
            // A null subdir becomes empty, which resolves to SimDirectory itself.
            String tTmp = subdir == null ? "" : subdir;
            if (!System.IO.Path.IsPathRooted(tTmp))
            {
                // SimObjects\Airplanes, for example, becomes that folder under SimDirectory, while
                // a rooted path is kept as given.
                tTmp = System.IO.Path.Combine(SimDirectory, tTmp);
            }
            //check existence
            if (System.IO.Directory.Exists(tTmp))
            {
                // Only existing folders are kept; no duplicate check is made here.
                localPaths.Add(tTmp);
            }
        }

        //read paths from simobject.cfg (not principle path, but sometimes Simobjectpath in fs folder
        //fs9.cfg relevant
        private void AddPathsFromConfigFile(List<String> retList)
        {
            //read unzipped simobjects from config file
            if ((simConfigFile != null) && (simConfigFile.fileName != null) && System.IO.File.Exists(simConfigFile.fileName))
            {
                // ReadData runs on each call, so the file is read again every time.
                simConfigFile.ReadData();

                CfgSection mainSection = simConfigFile.GetSection("[Main]");
                if (mainSection != null)
                {
                    foreach (String line in mainSection.body)
                    {
                        // Matches any [Main] line that contains SimObjectPaths anywhere, in any
                        // case, so numbered keys such as SimObjectPaths.0 and SimObjectPaths.1
                        // each add a path.
                        if (line.ToLower().Contains("SimObjectPaths".ToLower()))
                        {
                            // Takes the text between the first and the second =, and a line
                            // without = throws here.
                            String tTmp = line.Split('=')[1].Trim();
                            //remove comment
                            if (tTmp.Contains("//"))
                            {
                                // Everything from the first // onward is cut off as an inline
                                // comment.
                                tTmp = tTmp.Substring(0, tTmp.IndexOf("//"));
                            }
                            if (!System.IO.Path.IsPathRooted(tTmp))
                            {
                                tTmp = System.IO.Path.Combine(SimDirectory, tTmp);
                            }
                            //check existence
                            if (System.IO.Directory.Exists(tTmp))
                            {
                                // Folders that do not exist are skipped without notice.
                                retList.Add(tTmp);
                            }
                        }
                    }
                }
            }
        }

        private void AddPathsFromAddonCfg(AddOnConfig addcfg, List<String> retList)
        {
            //read all Package in add-ons.cfg
            if ((addcfg != null) && (addcfg.filename != null) && File.Exists(addcfg.filename))
            {
                // ReadData runs on each call and fills packages from the file.
                addcfg.ReadData();

                //handle every folder in the add-ons.cfg file, add everthing, which looks like SimObjects, e.g. ep_airports_packages_1
                foreach (AddonPackage package in addcfg.packages)
                {
                    // Inactive packages contribute nothing.
                    if (package.Active)
                    {
                        String path = null;
                        // Entry sections are taken as folders directly; unlike the config file
                        // paths, their existence is not checked.
                        if (package.type.ToLower().Contains("Entry".ToLower()))
                        {
                            path = package.Path;
                            if (!System.IO.Path.IsPathRooted(path))
                            {
                                path = System.IO.Path.Combine(SimDirectory, path);
                            }
                            retList.Add(path);
                        }

                        // Package sections are resolved through their add-on.xml; both tests run,
                        // so a type that contains both words is handled twice.
                        if (package.type.ToLower().Contains("Package".ToLower()))
                        {
                            string xmlfilename = Path.Combine(package.Path, "add-on.xml");
                            if (File.Exists(xmlfilename))
                            {
                                // Errors while reading or deserializing the XML are not caught
                                // here; they end GetSimObjectsPaths and pass to its caller.
                                System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(AddOnXml));
                                using (StreamReader file = new StreamReader(xmlfilename))
                                {
                                    AddOnXml xml = (AddOnXml)reader.Deserialize(file);
                                    foreach (AddonComponent component in xml.components)
                                    {
                                        // Only components whose category is simobjects, in any
                                        // case, are used; relative component paths resolve against
                                        // the package folder, not SimDirectory.
                                        if (component.Category.ToLower().Equals("simobjects"))
                                        {
                                            path = component.Path;
                                            if (!System.IO.Path.IsPathRooted(path))
                                            {
                                                path = System.IO.Path.Combine(package.Path, path);
                                            }
                                            retList.Add(path);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        //this function gets the encoding of the file in question
        public Encoding GetEncoding(string filename)
        {
            // A missing file yields Encoding.Default rather than an exception.
            if (!File.Exists(filename))
            {
                return Encoding.Default;
            }
            // Unlike SceneryFinder.GetEncoding, this looks only at the leading bytes, so a file
            // without a byte order mark always gets Encoding.Default.
            byte[] BOM = new byte[4];

            using (System.IO.FileStream file = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                // A file shorter than four bytes leaves the remaining entries at zero.
                file.Read(BOM, 0, 4);
            }

            // Analyze the BOM
            if (BOM[0] == 0x2b && BOM[1] == 0x2f && BOM[2] == 0x76) return Encoding.UTF7;
            if (BOM[0] == 0xef && BOM[1] == 0xbb && BOM[2] == 0xbf) return Encoding.UTF8;
            if (BOM[0] == 0xff && BOM[1] == 0xfe) return Encoding.Unicode; //UTF-16LE
            if (BOM[0] == 0xfe && BOM[1] == 0xff) return Encoding.BigEndianUnicode; //UTF-16BE
            if (BOM[0] == 0 && BOM[1] == 0 && BOM[2] == 0xfe && BOM[3] == 0xff) return Encoding.UTF32;
            return Encoding.Default;
        }
    }
}
