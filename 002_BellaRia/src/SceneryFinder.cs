/*
 * Builds one list of Prepar3D v2 scenery areas from three sources: the sections of scenery.cfg in
 * the program data folder, the packages in the roaming and program data add-ons.cfg files, and the
 * scenery components declared in each package's add-on.xml. ActivateSim, called from the
 * constructor, sets the folder paths that ReadSceneryCfgs joins with file names. Each
 * ReadSceneryCfgs call rebuilds sections, configfiles and maxLayer from scratch. Layers from
 * scenery.cfg set maxLayer, which then numbers add-on components that give no layer of their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Ude;
using System.Xml.Serialization;


namespace BellaRia
{
	/// <summary>
	/// Description of SceneryFinder.
	/// </summary>
	public class SceneryFinder
	{
		/// <summary>
		/// Holds scenery.cfg areas followed by add-on.xml scenery components, until the final Sort
		/// and Reverse in ReadSceneryCfgs reorder them.
		/// </summary>
		public List<SceneryElement> sections = new List<SceneryElement>();
		/// <summary>
		/// Filled in a fixed order: index 0 is the roaming add-ons.cfg and index 1 the program data
		/// add-ons.cfg. That position is copied into each component's configIndex.
		/// </summary>
		public List<AddOnConfig> configfiles = new List<AddOnConfig>();
		
		/// <summary>
		/// Starts at -1, so when scenery.cfg has no sections, the first add-on component without a
		/// layer gets layer 0.
		/// </summary>
		public int maxLayer = -1;
		private string ProgramDataFolder;                  // i.e. path to the ProgramData folder of the simulator
		private string AppDataRoamingFolder; // i.e. path to the configuration folder(s)
		private Simulator mySim; // points to a Simulator having its data loaded. Somewhat redundant but used below
		
		/// import all section found into a machine readable list, AddOnPackages will contain XLM files loaded
		/// amd object instances
		public SceneryFinder()
		{
			ActivateSim();
		}
		
		/// <summary>
		/// Reads the install directory from the Simulator that ActivateSim creates, so it depends
		/// on that lookup having found an installation.
		/// </summary>
		public string PathToSimulator {
			get { return mySim.SimDirectory; }
		}
		
		
		/// Reads all scenery entries from scenery.cfg, all add-ons from %PROGRAMDATA%/Lockheed Martin/Prepar3D v2/add-ons.cfg and all
		/// add-ons installed in %APPDATA%/Lockheed Martin/Prepar3D v2/add-ons.cfg and the add-ons themselves which
		/// have an add-on.xml in the top level folder.
		public void ReadSceneryCfgs()
		{
			string FilePath = "";
			
			try {
				sections.Clear();
				configfiles.Clear();
				maxLayer = -1;
				
				
				FilePath = Path.Combine(ProgramDataFolder, "scenery.cfg");
				AddOnConfig baseCfg = new AddOnConfig(FilePath, GetEncoding(FilePath));
				
				
				// The third argument lets a byte-order mark override the detected encoding. A
				// missing scenery.cfg makes this constructor throw, and the exception leaves the
				// method through the rethrowing catch.
				using (StreamReader FileToRead = new StreamReader(baseCfg.filename, baseCfg.fileEncoding, true)) {
					string LineFromFile = FileToRead.ReadLine();
					while (LineFromFile != null) {
						bool ReadLine = true;
						// Every line starting with a bracket opens a section; lines before the
						// first header are skipped one at a time.
						if (LineFromFile != null && LineFromFile.Trim().StartsWith("[")) {
							SceneryElement section = new SceneryElement(PARENT.SCENERYCFG, LineFromFile);
							while ((LineFromFile = FileToRead.ReadLine()) != null) {
								// A false result means the line belongs to the next section. The
								// current section is stored, and ReadLine is cleared so the outer
								// loop examines that same line as a header instead of reading past
								// it.
								if (!section.AddLine(LineFromFile)) {
									if (section.Title == null) {
										section.Title = section.Local;
									}
									sections.Add(section);
									ReadLine = false;
									break;
								}
							}
							// add the section at the end of file w/o loosing the last line
							if (LineFromFile == null) {
								if (section.Title == null) {
									section.Title = section.Local;
								}
								sections.Add(section);
							}
						}
						
						if (ReadLine)
							LineFromFile = FileToRead.ReadLine();
					}
				}
				
				// Example: sections with layers 1, 7 and 3 leave maxLayer at 7.
				foreach (var s in sections) {
					if (s.Layer > maxLayer) {
						maxLayer = s.Layer;
					}
				}
				
				FilePath = Path.Combine(AppDataRoamingFolder, "add-ons.cfg");
				AddOnConfig ac = new AddOnConfig(FilePath, GetEncoding(FilePath));
				
				
				List<string> vfyList = new List<string>();
				
				// This file is optional; when it is absent, ac is still added to configfiles with
				// no packages, which keeps the program data config at index 1.
				if (File.Exists(FilePath)) {
					using (StreamReader FileToRead = new StreamReader(ac.filename, ac.fileEncoding, true)) {
						string LineFromFile = FileToRead.ReadLine();
						while (LineFromFile != null) {
							bool ReadLine = true;
							// Any bracketed header starts a package here, unlike the program data
							// file below, which accepts only Package headers.
							if (LineFromFile != null && LineFromFile.Trim().StartsWith("[")) {
								AddonPackage package = new AddonPackage("");
								while ((LineFromFile = FileToRead.ReadLine()) != null) {
									if (!package.AddLine(LineFromFile)) {
										// Packages from this file are named after the last folder
										// of their Path, so C:\Addons\MyScenery gives MyScenery.
										DirectoryInfo di = new DirectoryInfo(package.Path);
										package.name = di.Name;
										vfyList.Add(package.Path.ToUpper());
										
										ac.packages.Add(package);
										ReadLine = false;
										break;
									}
								}
								// add the section at the end of file w/o loosing the last line
								if (LineFromFile == null) {
									DirectoryInfo di = new DirectoryInfo(package.Path);
									package.name = di.Name;
									vfyList.Add(package.Path.ToUpper());
									ac.packages.Add(package);
								}
							}
							
							if (ReadLine)
								LineFromFile = FileToRead.ReadLine();
						}
					}
				}
				
				List<string> verifyPath = new List<string>();
				List<AddonPackage> remList = new List<AddonPackage>();
				// Keeps the first package for each Path and removes later ones. The comparison is
				// exact and case-sensitive, so paths that differ only in letter case both stay.
				foreach (var a in ac.packages) {
					if (verifyPath.Contains(a.Path)) {
						remList.Add(a);
					} else {
						verifyPath.Add(a.Path);
					}
				}
				foreach (var a in remList) {
					ac.packages.Remove(a);
				}
				remList.Clear();
				
				configfiles.Add(ac);
				
				FilePath = Path.Combine(ProgramDataFolder, "add-ons.cfg");
				AddOnConfig ac2 = new AddOnConfig(FilePath, GetEncoding(FilePath));
				
				if (File.Exists(FilePath)) {
					using (StreamReader FileToRead = new StreamReader(ac2.filename, ac2.fileEncoding, true)) {
						string LineFromFile = FileToRead.ReadLine();
						while (LineFromFile != null) {
							bool ReadLine = true;
							// Header tests ignore case. Both header tests run on the same line in
							// one pass, so a Package section ended by a DiscoveryPath header is
							// followed at once by that discovery section.
							if (LineFromFile != null && LineFromFile.Trim().ToLower().StartsWith("[Package".ToLower())) {
								AddonPackage package = new AddonPackage("");
								while ((LineFromFile = FileToRead.ReadLine()) != null) {
									if (!package.AddLine(LineFromFile)) {
										// A Title given in the file becomes the package name;
										// otherwise the folder name is used.
										if (package.Title == null) {
											DirectoryInfo di = new DirectoryInfo(package.Path);
											package.name = di.Name;
											vfyList.Add(package.Path.ToUpper());
										} else {
											package.name = package.Title;
										}
										ac2.packages.Add(package);
										ReadLine = false;
										break;
									}
								}
								// add the section at the end of file w/o loosing the last line
								if (LineFromFile == null) {
									if (package.Title == null) {
										DirectoryInfo di = new DirectoryInfo(package.Path);
										package.name = di.Name;
									} else {
										package.name = package.Title;
									}
									vfyList.Add(package.Path.ToUpper());
									ac2.packages.Add(package);
								}
							}
							
							if (LineFromFile != null && LineFromFile.Trim().ToLower().StartsWith("[DiscoveryPath".ToLower())) {
								DiscoveryPath dp = new DiscoveryPath();
								while ((LineFromFile = FileToRead.ReadLine()) != null) {
									if (!dp.AddLine(LineFromFile)) {
										ac2.discoveryPaths.Add(dp);
										ReadLine = false;
										break;
									}
								}
								if (LineFromFile == null) {
									ac2.discoveryPaths.Add(dp);
								}
							}
							
							if (ReadLine)
								LineFromFile = FileToRead.ReadLine();
						}
					}
				}
				
				// verifyPath still holds the roaming paths, so a program data package that repeats
				// a roaming path is dropped here and the roaming entry is kept.
				foreach (var a in ac2.packages) {
					if (verifyPath.Contains(a.Path)) {
						remList.Add(a);
					} else {
						verifyPath.Add(a.Path);
					}
				}
				foreach (var a in remList) {
					ac2.packages.Remove(a);
				}
				
				
				configfiles.Add(ac2);
				
				// collect all packages processed and read the add-on.xml
				int index = 0;
				
				// add the XML file to packages which have an add-on.xml inside
				foreach (var c in configfiles) {
					// index counts the config being walked, 0 for roaming and 1 for program data.
					foreach (var p in c.packages) {
						string xmlPath = Path.Combine(p.Path, "add-on.xml");
						
						if (File.Exists(xmlPath)) {
							// Any exception while reading or handling one add-on.xml is swallowed.
							// Components processed before the failure stay in sections, and the
							// rest of that package is skipped.
							try {
								XmlSerializer ser = new XmlSerializer(typeof(AddOnXml));
								
								
								
								using (StreamReader reader = new StreamReader(xmlPath)) {
									p.addonXml = (AddOnXml)ser.Deserialize(reader);
									p.addonXml.package = p;
									p.addonXml.path = xmlPath;
									
									// A package with no components element gets an empty list, so
									// the loop below runs zero times instead of failing.
									if (p.addonXml.components == null) {
										p.addonXml.components = new List<AddonComponent>();
									}
									int compIndex = 1;
									
									foreach (var comp in p.addonXml.components) {
										comp.package = p;
										comp.index = compIndex++;
										comp.configIndex = index;
										comp.active = true;
										
										// Only scenery components become SceneryElements;
										// components of other categories are still indexed and
										// marked active.
										if (comp.Category.ToLower().Equals("scenery")) {
											SceneryElement se = new SceneryElement(PARENT.ADDONXML, p.addonXml.addonName);
											
											if (comp.Name != null) {
												se.Title = comp.Name;
											} else {
												se.Title = comp.Path;
											}
											se.packageRef = p;
											se.componentRef = comp;
											comp.eleRef = se;
											se.Local = comp.Path;
											// A component without a Layer goes above everything
											// seen so far. With maxLayer at 120 it gets 121 and
											// maxLayer becomes 121, so the next such component
											// gets 122. A given Layer is parsed as written and
											// does not update maxLayer.
											if (comp.Layer == null) {
												se.Layer = maxLayer + 1;
												maxLayer++;
											} else {
												se.Layer = int.Parse(comp.Layer);
											}
											se.Active = true;
											se.Required = p.Required;
											sections.Add(se);
										}
									}
								}
							} catch {
							}
						}
					}
					index++;
				}
				
				// Reverse turns the result of Sort into the opposite order of SceneryElement's own
				// comparison.
				sections.Sort();
				sections.Reverse();
			} catch {
				throw;
			}
		}
		
		public Encoding GetEncoding(string filename) {
			if (!File.Exists(filename)) return Encoding.Default;
			
			using (var fs = File.OpenRead(filename))
			{
				CharsetDetector cdet = new CharsetDetector();
				// Ude guesses the charset from the file content, and the name is mapped to a .NET
				// Encoding; for example, ASCII maps to UTF8. A missing file, an unknown name or no
				// result gives Encoding.Default.
				cdet.Feed(fs);
				cdet.DataEnd();
				if (cdet.Charset != null)
				{
					switch (cdet.Charset)
					{
						case "ASCII":
							return Encoding.UTF8; // UTF8 is ASCII compatible
						case "UTF-8":
							return Encoding.UTF8;
						case "UTF-16LE":
							return Encoding.Unicode;
						case "UTF-16BE":
							return Encoding.BigEndianUnicode;
						case "UTF-32LE":
						case "UTF-32BE":
							return Encoding.UTF32;
						default:
							return Encoding.Default;
					}
				}
				return Encoding.Default;
			}
		}
		
		
		/// <summary>
		/// Sets both folder paths to Prepar3D v2 under the roaming application data and common
		/// program data folders. mySim is created only when Prepar3D.cfg exists in the roaming
		/// folder and the SetupPath registry value names an existing directory; otherwise it stays
		/// null.
		/// </summary>
		void ActivateSim()
		{
			string documents = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string p3dDOCfolderData = Path.Combine(documents, @"Lockheed Martin\Prepar3D v2");
			AppDataRoamingFolder = p3dDOCfolderData;
			string progFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			ProgramDataFolder = Path.Combine(progFolder, @"Lockheed Martin\Prepar3D v2");
			
			string configFile = Path.Combine(p3dDOCfolderData, "Prepar3D.cfg");
			if (File.Exists(configFile))
			{

				// Opens the 32-bit view of HKLM, which on 64-bit Windows reads the WOW6432Node
				// branch whatever the process bitness.
				RegistryKey registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				registry = registry.OpenSubKey(@"SOFTWARE\Lockheed Martin\Prepar3D v2");
				Object so = null;
				if (registry != null)
				{
					so = registry.GetValue("SetupPath", null);
				}
				if (so != null && Directory.Exists(so.ToString()))
				{
					mySim = new Simulator(SIMULATOR.P3D_V2, so.ToString(), configFile);
				}	
			}
			
		}
	}
}
