/*
 * Collects the scenery list of an FSX install together with the add-on packages that bring scenery
 * of their own. The constructor must run first, because ActivateSim fills the two folder fields
 * that every file path is built from. ReadSceneryCfgs then rebuilds all result lists from scratch.
 * It parses the sections of scenery.cfg, then the package and discovery-path sections of the
 * roaming and the ProgramData add-ons.cfg, and finally each package's add-on.xml, whose scenery
 * components become further SceneryElement entries. maxLayer links these steps: it starts as the
 * highest layer in scenery.cfg and grows each time an add-on component without a layer is given
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;


namespace BellaRia
{

    /// <summary>
    /// Finds sections in the scenery.cfg file and the scenery components of the add-on packages
    /// </summary>
    public class SceneryFinder
    {
        /// <summary>
        /// Common application data folder plus Microsoft\FSX; scenery.cfg and the second
        /// add-ons.cfg are read from here.
        /// </summary>
        private String ProgramDataFolder;
        /// <summary>
        /// Per-user roaming application data folder plus Microsoft\FSX; it holds FSX.cfg and the
        /// first add-ons.cfg.
        /// </summary>
        private String AppDataRoamingFolder;
        /// <summary>
        /// Stays null unless ActivateSim finds both FSX.cfg and an existing install folder named in
        /// the registry.
        /// </summary>
        private Simulator mySim;

        //the final result
        public List<SceneryElement> sections = new List<SceneryElement>(); //the content of all scenery config files
        /// <summary>
        /// After a complete read, index 0 holds the roaming add-ons.cfg and index 1 the ProgramData
        /// one; each component's configIndex points into this list.
        /// </summary>
        public List<AddOnConfig> configfiles = new List<AddOnConfig>(); //the content of all addon config files
        /// <summary>
        /// -1 means no layer has been seen yet, so with an empty scenery.cfg the first
        /// auto-assigned layer is 0.
        /// </summary>
        public int maxLayer = -1; //the maximum Layer so far

        /// <summary>
        /// Resolves the folders and the simulator at construction, so ReadSceneryCfgs can be called
        /// right away.
        /// </summary>
        public SceneryFinder()
        {
            ActivateSim();
        }

        public String PathToSimulator
        {
            get
            {
                // Null when no FSX install was found, so callers must check the result before
                // building paths from it.
                return mySim == null ? null : mySim.SimDirectory;
            }
        }

        //this function reads all the SceneryObject-section in the scenery.cfg file  into a list
        public void ReadSceneryCfgs()
        {
            string filename = "";

            // Everything is read inside one try block. An exception ends the read early and goes
            // on to the caller; sections and configfiles keep whatever was added up to that point.
            try
            {

                //clear the sections and configfiles
                sections.Clear();
                configfiles.Clear();
                // Reset so that layers from an earlier read do not push newly assigned layers
                // higher.
                maxLayer = -1;

                //-------------------------------------------------
                //read the normal scenery.cfg        

                filename = Path.Combine(ProgramDataFolder, "scenery.cfg");
                // No File.Exists check comes before this file, unlike the add-ons.cfg files below;
                // GetEncoding returns Encoding.Default for a missing file, and the StreamReader
                // then throws, which ends the whole read.
                AddOnConfig myAddOn = new AddOnConfig(
                    filename,
                    GetEncoding(filename)
                );

                // The final true lets a byte order mark in the file override the encoding passed
                // in.
                using (StreamReader streamReader = new StreamReader(myAddOn.filename, myAddOn.fileEncoding, true))
                {

                    string line = streamReader.ReadLine();
                    while (line != null)
                    {

                        // Set to false when an inner loop has already read the header of the next
                        // section, so the outer loop examines that line instead of reading past
                        // it; lines before the first bracketed header are skipped.
                        bool lookForNextLine = true;
                        //found entry of scenery.cfg (statement [Area.n] or [Data]
                        if (line != null && line.Trim().StartsWith("["))
                        {

                            //create new element of the right type
                            SceneryElement container = new SceneryElement(PARENT.SCENERYCFG, line);

                            //add the line, until next section begins
                            while ((line = streamReader.ReadLine()) != null)
                            {
                                // AddLine returning false marks the start of the next section, and
                                // the rejected header stays in line for the outer loop.
                                if (!container.AddLine(line))
                                {
                                    // Sections without a Title line are named after their Local
                                    // value.
                                    if (container.Title == null)
                                    {
                                        container.Title = container.Local;
                                    }
                                    sections.Add(container);
                                    lookForNextLine = false;
                                    break;
                                }

                            }

                            // Reached when the file ended inside a section; no following header
                            // closed it, so it still has to be stored here.
                            if (line == null)
                            {
                                if (container.Title == null)
                                {
                                    container.Title = container.Local;
                                }
                                sections.Add(container);
                            }
                        }

                        //loop to next element
                        if (lookForNextLine)
                        {
                            line = streamReader.ReadLine();
                        }
                    }
                }//end using

                // Example: layers 1 to 120 in scenery.cfg give a maxLayer of 120, so the first
                // add-on component without a layer gets 121.
                foreach (SceneryElement sce in sections)
                {
                    if (sce.Layer > maxLayer)
                    {
                        maxLayer = sce.Layer;
                    }
                }


                //-------------------------------------------------
                // read the addon.cfg file in the roaming folder

                filename = Path.Combine(AppDataRoamingFolder, "add-ons.cfg");
                // Unlike the ProgramData file, any bracketed header here starts a package,
                // whatever its name.
                myAddOn = new AddOnConfig(
                    filename,
                    GetEncoding(filename)
                );

                List<String> installedPackets = new List<String>();
                if (File.Exists(filename))
                {

                    using (StreamReader streamReader = new StreamReader(myAddOn.filename, myAddOn.fileEncoding, true))
                    {

                        string line = streamReader.ReadLine();
                        while (line != null)
                        {

                            bool lookForNextLine = true;
                            //found entry of add-ons.cfg
                            if (line != null && line.Trim().StartsWith("["))
                            {

                                //create new package
                                AddonPackage package = new AddonPackage("");

                                //add the line, until next section begins
                                while ((line = streamReader.ReadLine()) != null)
                                {
                                    if (!package.AddLine(line))
                                    {
                                        // The package is named after the last folder of its Path;
                                        // a Path ending in Scenery\Harbor gives the name Harbor.
                                        DirectoryInfo dir = new DirectoryInfo(package.Path);
                                        package.name = dir.Name;
                                        installedPackets.Add(package.Path.ToUpper());
                                        myAddOn.packages.Add(package);
                                        lookForNextLine = false;
                                        break;
                                    }

                                }

                                // The file ended inside a package section, so the package is
                                // stored the same way as above.
                                if (line == null)
                                {
                                    DirectoryInfo dir = new DirectoryInfo(package.Path);
                                    package.name = dir.Name;
                                    installedPackets.Add(package.Path.ToUpper());
                                    myAddOn.packages.Add(package);
                                }
                            }

                            //loop to next element
                            if (lookForNextLine)
                            {
                                line = streamReader.ReadLine();
                            }
                        }
                    }//end using
                }

                // Shared by both duplicate passes, so a path already seen in the roaming file also
                // drops the matching package from the ProgramData file.
                List<String> alreadyCreated = new List<string>();
                List<AddonPackage> removeFromList = new List<AddonPackage>();
                // Uses an exact, case-sensitive string match on Path; the first package with a
                // given Path is kept.
                foreach (AddonPackage package in myAddOn.packages)
                {
                    if (alreadyCreated.Contains(package.Path))
                    {
                        removeFromList.Add(package);
                    }
                    else
                    {
                        alreadyCreated.Add(package.Path);
                    }
                }
                // Duplicates are removed only after the scan, because removing items from a List
                // while a foreach enumerates it throws.
                foreach (AddonPackage package in removeFromList)
                {
                    myAddOn.packages.Remove(package);
                }
                // Emptied so the second pass collects only its own duplicates.
                removeFromList.Clear();
                // Added before the ProgramData file is read, which places it at index 0.
                configfiles.Add(myAddOn);


                //-------------------------------------------------
                // read the addon.cfg file in the ProgramData folder

                filename = Path.Combine(ProgramDataFolder, "add-ons.cfg");
                myAddOn = new AddOnConfig(
                    filename,
                    GetEncoding(filename)
                );

                if (File.Exists(filename))
                {

                    using (StreamReader streamReader = new StreamReader(myAddOn.filename, myAddOn.fileEncoding, true))
                    {

                        string line = streamReader.ReadLine();
                        while (line != null)
                        {

                            bool lookForNextLine = true;
                            //found entry of add-ons.cfg (statement [Package.n])
                            if (line != null && line.Trim().ToLower().StartsWith("[Package".ToLower()))
                            {

                                //create new package
                                AddonPackage package = new AddonPackage("");

                                //add the line, until next section begins
                                while ((line = streamReader.ReadLine()) != null)
                                {
                                    if (!package.AddLine(line))
                                    {
                                        // A Title, when present, becomes the package name;
                                        // otherwise the folder name is used, as in the roaming
                                        // file.
                                        if (package.Title == null)
                                        {
                                            DirectoryInfo dir = new DirectoryInfo(package.Path);
                                            package.name = dir.Name;
                                            installedPackets.Add(package.Path.ToUpper());
                                        }
                                        else
                                        {
                                            package.name = package.Title;
                                        }
                                        myAddOn.packages.Add(package);
                                        lookForNextLine = false;
                                        break;
                                    }
                                }

                                if (line == null)
                                {
                                    if (package.Title == null)
                                    {
                                        DirectoryInfo dir = new DirectoryInfo(package.Path);
                                        package.name = dir.Name;
                                    }
                                    else
                                    {
                                        package.name = package.Title;
                                    }
                                    installedPackets.Add(package.Path.ToUpper());
                                    myAddOn.packages.Add(package);
                                }
                            }


                            // This check runs on the same line after a package section has ended,
                            // so a DiscoveryPath header that directly follows a package is handled
                            // in the same pass of the outer loop.
                            if (line != null && line.Trim().ToLower().StartsWith("[DiscoveryPath".ToLower()))
                            {

                                //create new discoveredPath
                                DiscoveryPath discoveredPath = new DiscoveryPath();

                                //add the line, until next section begins
                                while ((line = streamReader.ReadLine()) != null)
                                {
                                    if (!discoveredPath.AddLine(line))
                                    {
                                        myAddOn.discoveryPaths.Add(discoveredPath);
                                        lookForNextLine = false;
                                        break;
                                    }

                                }

                                if (line == null)
                                {
                                    myAddOn.discoveryPaths.Add(discoveredPath);
                                }
                            }


                            //loop to next element
                            if (lookForNextLine)
                            {
                                line = streamReader.ReadLine();
                            }
                        }
                    }//end using
                }

                // Second duplicate pass, over the ProgramData packages; it still uses the paths
                // collected from the roaming file.
                foreach (AddonPackage package in myAddOn.packages)
                {
                    if (alreadyCreated.Contains(package.Path))
                    {
                        removeFromList.Add(package);
                    }
                    else
                    {
                        alreadyCreated.Add(package.Path);
                    }
                }
                foreach (AddonPackage package in removeFromList)
                {
                    myAddOn.packages.Remove(package);
                }
                // This config takes index 1 of configfiles.
                configfiles.Add(myAddOn);

                // Position of the current AddOnConfig in configfiles; it is copied into each
                // component as configIndex.
                int currentIndex = 0;
                //read all add-on.xml
                foreach (AddOnConfig addOnConfig in configfiles)
                {
                    foreach (AddonPackage item in addOnConfig.packages)
                    {
                        filename = Path.Combine(item.Path, "add-on.xml");
                        if (File.Exists(filename))
                        {
                            // Any failure for one package is swallowed here, such as malformed
                            // XML, a missing Category or a Layer that int.Parse rejects; sections
                            // already created for that package stay in the list, and the next
                            // package is tried.
                            try
                            {
                                XmlSerializer reader = new XmlSerializer(typeof(AddOnXml));
                                using (StreamReader file = new StreamReader(filename))
                                {
                                    item.addonXml = (AddOnXml)reader.Deserialize(file);
                                    // These back references let the XML and its components be
                                    // traced to their owning package.
                                    item.addonXml.package = item;
                                    item.addonXml.path = filename;
                                    if (item.addonXml.components == null)
                                    {
                                        item.addonXml.components = new List<AddonComponent>();
                                    }
                                    // Component indexes start at 1 and count every component, not
                                    // only the scenery ones.
                                    int componentIndex = 1;
                                    foreach (AddonComponent component in item.addonXml.components)
                                    {
                                        component.package = item;
                                        component.index = componentIndex++;
                                        component.configIndex = currentIndex;
                                        component.active = true;
                                        // Category is compared case-insensitively; components of
                                        // other categories only get the references set above.
                                        if (component.Category.ToLower().Equals("scenery"))
                                        {
                                            // The section header handed to the element is the
                                            // package's addonName from the XML.
                                            SceneryElement container = new SceneryElement(PARENT.ADDONXML, item.addonXml.addonName);
                                            if (component.Name != null)
                                            {
                                                container.Title = component.Name;
                                            }
                                            else
                                            {
                                                container.Title = component.Path;
                                            }
                                            container.packageRef = item;
                                            container.componentRef = component;
                                            component.eleRef = container;
                                            // Local holds the component's own Path, relative or
                                            // rooted exactly as written in the XML.
                                            container.Local = component.Path;
                                            // A component without a layer is placed one above the
                                            // highest layer so far; with a maxLayer of 120, two
                                            // such components get 121 and 122.
                                            if (component.Layer == null)
                                            {
                                                container.Layer = maxLayer+1;
                                                maxLayer++;
                                            }
                                            else
                                            {
                                                container.Layer = int.Parse(component.Layer);
                                            }
                                            container.Active = true;
                                            container.Required = item.Required;
                                            sections.Add(container);
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Counts AddOnConfig entries, not packages.
                    currentIndex++;
                }

                //sort scenery objects

                sections.Sort();
                // Sort uses SceneryElement's own comparison, and reversing the list turns that
                // order into descending order.
                sections.Reverse();

            }

            catch 
            {
                // Rethrows the original exception unchanged, stack trace included.
                throw;
            }
        }

        //this function gets the encoding of the file in question
        public Encoding GetEncoding(string filename)
        {
            // A missing file yields Encoding.Default rather than an error, so callers can probe
            // files that may not exist.
            if (!File.Exists(filename))
            {
                return Encoding.Default;
            }

            // Ude guesses the charset from the file content as a whole, not only from a byte order
            // mark.
            Ude.CharsetDetector cdet = new Ude.CharsetDetector();
            using (FileStream fs = File.OpenRead(filename))
            {
                // DataEnd finishes detection, after which Charset holds the best guess, or null
                // when there was none.
                cdet.Feed(fs);
                cdet.DataEnd();
                if (cdet.Charset != null)
                {
                    switch (cdet.Charset)
                    {
                        // ASCII is read as UTF-8, which decodes plain ASCII text the same way.
                        case "ASCII":
                            return Encoding.UTF8;
                        case "UTF-8":
                            return Encoding.UTF8;
                        case "UTF-16LE":
                            return Encoding.Unicode;
                        case "UTF-16BE":
                            return Encoding.BigEndianUnicode;
                        case "UTF-32LE":
                            return Encoding.UTF32;
                        case "UTF-32BE":
                            return Encoding.UTF32;
                        // Any other detected charset falls back to the system default code page.
                        default:
                            return Encoding.Default;
                    }
                }
                return Encoding.Default;
            }
        }


        private void ActivateSim()
        {
            // Per-user roaming folder in which FSX keeps FSX.cfg and the user's add-ons.cfg.
            string s = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft"), "FSX");
            AppDataRoamingFolder = s;

            ProgramDataFolder = Path.Combine(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Microsoft"
                ), "FSX"
            );

            string configFile = Path.Combine(AppDataRoamingFolder, "FSX.cfg");

            // The registry is consulted only when FSX.cfg exists, so a registry entry on its own
            // does not count as an install.
            if (File.Exists(configFile))
            {
                // The 32-bit registry view is requested explicitly, whatever the bitness of this
                // process.
                Microsoft.Win32.RegistryKey materialKey = Microsoft.Win32.RegistryKey.OpenBaseKey(
                    Microsoft.Win32.RegistryHive.LocalMachine,
                    Microsoft.Win32.RegistryView.Registry32
                );
                materialKey = materialKey.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft Games\Flight Simulator\10.0");

                object o = null;
                // OpenSubKey returns null when the key is absent, which leaves o null.
                if (materialKey != null)
                {
                    // SetupPath is tried first, and install_path only when SetupPath is missing.
                    o = materialKey.GetValue("SetupPath", null);
                    //try again
                    if (o == null)
                    {
                        o = materialKey.GetValue("install_path", null);
                    }
                }

                // Both the registry value and the folder it names must exist; otherwise mySim
                // stays null.
                if ((o != null) && System.IO.Directory.Exists(o.ToString()))
                {
                    mySim = new Simulator(SIMULATOR.FSX, o.ToString(), configFile);
                }
            }
        }


    }//end SceneryFinder
}
