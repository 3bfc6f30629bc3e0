/*
 * Reads and models add-on and scenery configuration. AddOnConfig.ReadData and ConfigFile.ReadData
 * read a text file line by line and start a new AddonPackage or CfgSection at each line whose
 * trimmed text begins with '['. They pass the following lines to that object's AddLine until it
 * returns false, and that line then becomes the next header. AddonPackage, DiscoveryPath and
 * SceneryElement parse key=value lines by case-insensitive prefix. AddOnXml and AddonComponent are
 * mapped by XmlSerializer. Their XmlIgnore fields link packages, components and scenery elements,
 * which SceneryElement uses to find its folder and to sort itself.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;

namespace BellaRia
{
    /// <summary>
    /// One component entry of an add-on XML document. XmlSerializer fills the public string fields
    /// from child elements of the same name and skips the XmlIgnore fields, which hold runtime
    /// state.
    /// </summary>
    public class AddonComponent : IComparable<AddonComponent>
    {
        [XmlElement(ElementName = "Category")]
        public string Category;
        [XmlElement(ElementName = "Path")]
        public string Path;
        [XmlElement(ElementName = "Name")]
        public string Name;
        [XmlElement(ElementName = "Type")]
        public string Type;
        [XmlElement(ElementName = "Layer")]
        public string Layer;
        [XmlElement(ElementName = "CommandLine")]
        public string CommandLine;

        [XmlElement(ElementName = "DLLType")]
        public string DLLType;
        [XmlElement(ElementName = "DLLStartName")]
        public string DLLStartName;
        [XmlElement(ElementName = "DLLStopName")]
        public string DLLStopName;

        [XmlElement(ElementName = "NewConsole")]
        public string NewConsole;


        /// <summary>
        /// These links and positions never come from the XML. index is the sort key for CompareTo
        /// here and for SceneryElement's ordering of add-on elements.
        /// </summary>
        [XmlIgnore] public AddonPackage package = null;
        [XmlIgnore] public SceneryElement eleRef = null;
        [XmlIgnore] public int index;
        [XmlIgnore] public int configIndex = 0;
        [XmlIgnore] public bool active;

        /// <summary>
        /// Orders components by ascending index. Because this is an explicit interface
        /// implementation, the default comparer used by List.Sort picks it up. A null other throws
        /// NullReferenceException.
        /// </summary>
        int IComparable<AddonComponent>.CompareTo(AddonComponent other)
        {
            return index.CompareTo(other.index);
        }
    }

    /// <summary>
    /// Holds the packages read from one add-on configuration file. filename and fileEncoding are
    /// only used when ReadData runs.
    /// </summary>
    public class AddOnConfig
    {
        public string filename;
        public List<AddonPackage> packages;
        public List<DiscoveryPath> discoveryPaths;
        public Encoding fileEncoding;

        /// <summary>
        /// Only stores its arguments and creates empty lists. Nothing is read until ReadData is
        /// called.
        /// </summary>
        public AddOnConfig(string filename, Encoding fileEncoding)
        {
            this.filename = filename;
            this.fileEncoding = fileEncoding;
            packages = new List<AddonPackage>();
            discoveryPaths = new List<DiscoveryPath>();
        }

        public void ReadData()
        {
            // With true, a byte order mark in the file overrides fileEncoding; without a mark, the
            // given encoding is used.
            using (StreamReader fltdoc = new StreamReader(filename, fileEncoding, true))
            {
                string line = fltdoc.ReadLine();
                while (line != null)
                {
                    // doNotInitLine becomes false only when the inner loop stopped on the next
                    // header. line already holds that header then, and reading another line would
                    // skip the whole following section.
                    bool doNotInitLine = true;
                    // Lines before the first header are skipped. The trimmed header, for example
                    // "[Package.2]", is stored as the package's type.
                    if (line != null && line.Trim().StartsWith("["))
                    {
                        AddonPackage package = new AddonPackage(line.Trim());
                        while ((line = fltdoc.ReadLine()) != null)
                        {
                            // AddLine returns false only at a header line, so the package is
                            // complete here. Its name is the last folder of Path: "C:\Addons\Foo"
                            // gives "Foo". A package without a Path line passes null to
                            // DirectoryInfo, which throws ArgumentNullException and ends the read.
                            if (!package.AddLine(line))
                            {
                                DirectoryInfo di = new DirectoryInfo(package.Path);
                                package.name = di.Name;
                                packages.Add(package);
                                doNotInitLine = false;
                                break;
                            }
                        }
                        // The file ended inside a section, so the break was never reached and the
                        // last package is added here. line is null, so the outer loop ends too.
                        if (line == null)
                        {
                            DirectoryInfo di = new DirectoryInfo(package.Path);
                            package.name = di.Name;
                            packages.Add(package);
                        }
                    }
                    if (doNotInitLine)
                        line = fltdoc.ReadLine();
                }
            }
        }
    }

    /// <summary>
    /// One bracketed section of the add-on configuration. type holds the raw header text and name
    /// is set by ReadData. index is not parsed from the file; it is only the key CompareTo sorts
    /// on.
    /// </summary>
    public class AddonPackage : IComparable<AddonPackage>
    {
        public string type;
        public string name;
        public int index;
        public string Title;
        public string Path;
        public string Type;
        public bool Active;
        public bool Required;
        public AddOnXml addonXml;

        public AddonPackage(string type)
        {
            this.type = type;
        }

        public bool AddLine(string line)
        {
            // The section ends at null or at a line whose first character is '['. Every other
            // line, comment lines included, returns true whether or not a key matched.
            if (line == null || (!line.Trim().StartsWith("//") && line.StartsWith("[")))
                return false;
            else
            {
                // Keys match by case-insensitive prefix. The value is the trimmed text between the
                // first and second '=': "path = C:\Addons\Foo " gives "C:\Addons\Foo". A matching
                // line with no '=' leaves Split with one element, so the [1] index throws.
                if (line.ToLower().StartsWith("Path".ToLower())) Path = line.Split('=')[1].Trim();
                if (line.ToLower().StartsWith("Active".ToLower()))
                {
                    // Any value that starts with "true" in any case sets the flag, so "TRUE" from
                    // WriteToAddonsCfg reads back as true. Every other value, including an empty
                    // one, clears it.
                    string active = line.Split('=')[1].Trim();
                    if (active != null && active.ToLower().StartsWith("true"))
                    {
                        Active = true;
                    }
                    else
                    {
                        Active = false;
                    }
                }
                if (line.ToLower().StartsWith("Required".ToLower()))
                {
                    // Same rule as Active: only values that start with "true", in any case, set
                    // the flag.
                    string required = line.Split('=')[1].Trim();
                    if (required != null && required.ToLower().StartsWith("true"))
                    {
                        Required = true;
                    }
                    else
                    {
                        Required = false;
                    }
                }
                if (line.ToLower().StartsWith("Title".ToLower())) Title = line.Split('=')[1].Trim();
                if (line.ToLower().StartsWith("Type".ToLower())) Type = line.Split('=')[1].Trim();

                return true;
            }
        }

        /// <summary>
        /// Writes the section in the format AddLine reads back. The header uses the caller's index,
        /// not the index field. Path is always written, even when null. Title and Type are written
        /// only when non-empty, and the flags as TRUE or FALSE.
        /// </summary>
        public void WriteToAddonsCfg(StreamWriter writer, int index)
        {
            writer.WriteLine("[Package." + index + "]");
            writer.WriteLine("Path=" + Path);
            if (Title != null && Title.Length > 0)
                writer.WriteLine("Title=" + Title);
            if (Type != null && Type.Length > 0)
                writer.WriteLine("Type=" + Type);
            writer.WriteLine("Active=" + (Active ? "TRUE" : "FALSE"));
            writer.WriteLine("Required=" + (Required ? "TRUE" : "FALSE"));
        }

        /// <summary>
        /// Sorts packages by ascending index. A null other throws.
        /// </summary>
        int IComparable<AddonPackage>.CompareTo(AddonPackage other)
        {
            return index.CompareTo(other.index);
        }
    }

    /// <summary>
    /// Root of an add-on XML document for XmlSerializer. Each List field maps to repeated elements
    /// directly under the root with no wrapper element. version, id and type keep the defaults set
    /// here unless the document supplies those attributes.
    /// </summary>
    [XmlRoot(ElementName = "SimBase.Document")]
    public class AddOnXml
    {
        [XmlElement(ElementName = "AddOn.Name")]
        public string addonName;
        [XmlElement(ElementName = "AddOn.Description")]
        public string addOnDescription;
        [XmlAttribute("Type")]
        public string type = "AddOnXml";
        [XmlElement(ElementName = "AddOn.Component")]
        public List<AddonComponent> components;
        /// <summary>
        /// Disabled components use their own element name, so they are read and written apart from
        /// components.
        /// </summary>
        [XmlElement(ElementName = "AddOn.Component.Disabled")]
        public List<AddonComponent> disabledComponents;
        [XmlAttribute("version")]
        public string version = "4,0";
        [XmlAttribute("id")]
        public string id = "add-on";
        /// <summary>
        /// path and package are runtime links that XmlSerializer does not read or write.
        /// </summary>
        [XmlIgnore]
        public string path = null;
        [XmlIgnore]
        public AddonPackage package = null;

        /// <summary>
        /// Returns addonName, which is null when the document had no AddOn.Name element.
        /// </summary>
        public override string ToString()
        {
            return addonName;
        }
    }

    /// <summary>
    /// Keeps one bracketed section of a generic config file as raw lines so it can be written back.
    /// title is the untrimmed header line, which is also the first entry of body.
    /// </summary>
    public class CfgSection
    {
        public string title;
        public List<string> body = new List<string>();

        /// <summary>
        /// A null line leaves title null and body empty.
        /// </summary>
        public CfgSection(string line)
        {
            if (line != null)
            {
                title = line;
                body.Add(line);
            }
        }

        public bool AddLine(string line)
        {
            // A line that starts with "[" after trimming ends the section, matching the header
            // test in ConfigFile.ReadData.
            if (line == null || (!line.Trim().StartsWith("//") && line.Trim().StartsWith("[")))
                return false;
            else
            {
                // Blank and whitespace-only lines are dropped, so WriteData does not keep the
                // original spacing inside a section.
                if (line.Trim().Length > 0)
                    body.Add(line);
                return true;
            }
        }

        /// <summary>
        /// Writes the header and the kept lines, then one empty line as a separator before the next
        /// section.
        /// </summary>
        public void WriteData(StreamWriter writer)
        {
            foreach (string lineToBeWritten in body)
            {
                writer.WriteLine(lineToBeWritten);
            }
            writer.WriteLine();
        }
    }

    /// <summary>
    /// Reads a config file into CfgSection objects in file order. The section list is private, so
    /// GetSection is the only way to reach a section.
    /// </summary>
    public class ConfigFile
    {
        public string fileName;
        List<CfgSection> sections = new List<CfgSection>();

        public ConfigFile(string fileName)
        {
            this.fileName = fileName;
        }

        public void ReadData()
        {
            // No encoding is given, so StreamReader reads UTF-8 and switches only when it finds a
            // byte order mark.
            using (StreamReader fltdoc = new StreamReader(fileName))
            {
                // Same read-ahead scheme as AddOnConfig.ReadData: the header that ends one section
                // stays in line and opens the next.
                string line = fltdoc.ReadLine();
                while (line != null)
                {
                    bool doNotInitLine = true;
                    if (line != null && line.Trim().StartsWith("["))
                    {
                        CfgSection section = new CfgSection(line);
                        while ((line = fltdoc.ReadLine()) != null)
                        {
                            if (!section.AddLine(line))
                            {
                                sections.Add(section);
                                doNotInitLine = false;
                                break;
                            }
                        }
                        if (line == null)
                        {
                            sections.Add(section);
                        }
                    }
                    if (doNotInitLine)
                        line = fltdoc.ReadLine();
                }
            }
        }

        /// <summary>
        /// Compares title case-insensitively with the whole untrimmed header line, brackets
        /// included, so callers ask for a name such as "[General]". Returns the first match or
        /// null; a null title throws.
        /// </summary>
        public CfgSection GetSection(string title)
        {
            foreach (CfgSection section in sections)
            {
                if (section.title.ToLower().Equals(title.ToLower()))
                    return section;
            }
            return null;
        }
    }

    /// <summary>
    /// Parses a discovery path section like AddonPackage, but keeps Active as the raw text instead
    /// of a bool.
    /// </summary>
    public class DiscoveryPath
    {
        public string Title;
        public string Path;
        public string Type;
        public string Active;

        public bool AddLine(string line)
        {
            if (line == null || (!line.Trim().StartsWith("//") && line.StartsWith("[")))
                return false;
            else
            {
                if (line.ToLower().StartsWith("Path".ToLower())) Path = line.Split('=')[1].Trim();
                // Active keeps its exact text, so whatever case the file used is written back
                // unchanged.
                if (line.ToLower().StartsWith("Active".ToLower())) Active = line.Split('=')[1].Trim();
                if (line.ToLower().StartsWith("Title".ToLower())) Title = line.Split('=')[1].Trim();
                if (line.ToLower().StartsWith("Type".ToLower())) Type = line.Split('=')[1].Trim();
                return true;
            }
        }

        public void WriteToAddonsCfg(StreamWriter writer, int index)
        {
            writer.WriteLine("[DiscoveryPath." + index + "]");
            writer.WriteLine("Path=" + Path);
            if (Title != null && Title.Length > 0)
                writer.WriteLine("Title=" + Title);
            if (Type != null && Type.Length > 0)
                writer.WriteLine("Type=" + Type);
            // An Active line is written only when the section had one, so a missing entry stays
            // missing.
            if (Active != null)
                writer.WriteLine("Active=" + Active);
        }
    }

    /// <summary>
    /// One scenery area entry with its parsed flags and layer, plus optional links to a package and
    /// component. Those links decide where IsSceneryPathOK looks and how CompareTo orders the
    /// entry.
    /// </summary>
    public class SceneryElement : IComparable<SceneryElement>
    {
        public PARENT parent;
        public string Package;
        public string Title;
        public string Local;
        public string Texture_ID;
        public bool Active;
        public bool Required;
        public int Layer;

        public int numFiles;
        public double sizeMbyte;
        /// <summary>
        /// Every line accepted by AddLine, stored as read.
        /// </summary>
        private List<string> body = new List<string>();

        public AddonPackage packageRef;
        public AddonComponent componentRef;

        /// <summary>
        /// Cached scan result, meaningful only once pathScanned is true.
        /// </summary>
        private bool isPathOK = false;
        public bool pathScanned = false;
        public string sceneryPath;

        /// <summary>
        /// Layer starts at -1 until a Layer line is read, so such elements sort before any parsed
        /// layer of 0 or more.
        /// </summary>
        public SceneryElement(PARENT parent, string package)
        {
            this.parent = parent;
            Package = package;
            Layer = -1;
        }

        public bool AddLine(string line)
        {
            if (line == null || (!line.Trim().StartsWith("//") && line.StartsWith("[")))
                return false;
            else
            {
                body.Add(line);
                // Local takes priority over Remote. Remote is used only while Local is still null,
                // and a later Local line overwrites it. Texture_ID is likewise kept only while
                // Local is null.
                if (line.ToLower().StartsWith("Title".ToLower())) Title = line.Split('=')[1].Trim();
                if (line.ToLower().StartsWith("Local".ToLower())) Local = line.Split('=')[1].Trim();
                if (line.ToLower().StartsWith("Remote".ToLower()) && Local == null) Local = line.Split('=')[1].Trim();
                if (line.ToLower().StartsWith("Texture_ID".ToLower()) && Local == null) Texture_ID = line.Split('=')[1].Trim();
                if (line.ToLower().StartsWith("Active".ToLower()))
                {
                    string active = line.Split('=')[1].Trim();
                    if (active != null && active.ToLower().StartsWith("true"))
                    {
                        Active = true;
                    }
                    else
                    {
                        Active = false;
                    }
                }
                if (line.ToLower().StartsWith("Required".ToLower()))
                {
                    string required = line.Split('=')[1].Trim();
                    if (required != null && required.ToLower().StartsWith("true"))
                    {
                        Required = true;
                    }
                    else
                    {
                        Required = false;
                    }
                }
                // int.Parse throws FormatException on a non-numeric layer value, and AddLine does
                // not catch it.
                if (line.ToLower().StartsWith("Layer".ToLower())) Layer = int.Parse(line.Split('=')[1].Trim());

                return true;
            }
        }

        /// <summary>
        /// Reports whether the entry's folder holds .bgl files, either in a subfolder named scenery
        /// or directly in the folder. The answer is computed once and cached.
        /// </summary>
        public bool IsSceneryPathOK(string PathToSimulator)
        {
            // Without Local the answer is false and nothing is cached, so a call made after Local
            // is set still scans.
            if (Local == null)
                return false;
            if (pathScanned)
                return isPathOK;
            else
            {
                // The element is marked scanned before the scan, so a failed or throwing scan is
                // cached as false as well.
                pathScanned = true;
                isPathOK = false;
                try
                {
                    sceneryPath = "";
                    // Add-on elements resolve Local against their package folder. Other elements
                    // use Local as is when rooted, and otherwise place it under PathToSimulator:
                    // "Scenery\Foo" under "C:\Sim" gives "C:\Sim\Scenery\Foo". With no base,
                    // sceneryPath stays empty, DirectoryInfo throws, and the catch leaves the
                    // result false.
                    if (packageRef != null && packageRef.addonXml != null)
                    {
                        if (packageRef.Path != null)
                            sceneryPath = System.IO.Path.Combine(packageRef.Path, Local);
                    }
                    else
                    {
                        if (!System.IO.Path.IsPathRooted(Local))
                        {
                            if (PathToSimulator != null)
                                sceneryPath = System.IO.Path.Combine(PathToSimulator, Local);
                        }
                        else
                        {
                            sceneryPath = Local;
                        }
                    }
                    DirectoryInfo sceneryDir = new DirectoryInfo(sceneryPath);
                    if (sceneryDir.Exists)
                    {
                        // The first subfolder named scenery, in any case, decides the search. The
                        // loop stops there whether or not it holds .bgl files.
                        foreach (string subDir in Directory.EnumerateDirectories(sceneryDir.FullName))
                        {
                            DirectoryInfo dir = new DirectoryInfo(subDir);
                            if (dir.Name.ToLower().Equals("scenery"))
                            {
                                if (dir.GetFiles("*.bgl").Length > 0)
                                    isPathOK = true;
                                break;
                            }
                        }
                        // Falls back to .bgl files lying directly in the folder itself.
                        if (!isPathOK)
                        {
                            if (sceneryDir.GetFiles("*.bgl").Length > 0)
                                isPathOK = true;
                        }
                    }
                }
                catch { }
                return isPathOK;
            }
        }

        /// <summary>
        /// Sorts by ascending Layer first. Within one layer, two ADDONXML elements of the same
        /// package follow component index, and those of different packages follow package index.
        /// Any other pair sorts in reverse PARENT order, and two equal non-ADDONXML parents compare
        /// as 0. ADDONXML elements need packageRef and componentRef set.
        /// </summary>
        int IComparable<SceneryElement>.CompareTo(SceneryElement other)
        {
            if (Layer == other.Layer)
            {
                if (parent == other.parent)
                {
                    if (parent == PARENT.ADDONXML)
                    {
                        if (packageRef.Equals(other.packageRef))
                            return componentRef.index.CompareTo(other.componentRef.index);
                        else
                            return packageRef.index.CompareTo(other.packageRef.index);
                    }
                }
                return (-1) * parent.CompareTo(other.parent);
            }
            else
                return Layer.CompareTo(other.Layer);
        }

        /// <summary>
        /// Pads with zeros to three characters: 7 gives "007" and 42 gives "042". Values of 100 or
        /// more are returned unchanged.
        /// </summary>
        public string make3Digits(int val)
        {
            string value = "" + val;
            if (val < 10)
            {
                value = "00" + value;
            }
            else
            {
                if (val < 100)
                {
                    value = "0" + value;
                }
            }
            return value;
        }
        /// <summary>
        /// Returns Title, which is null when no Title line was read.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }
}
