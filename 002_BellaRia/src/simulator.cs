/*
 * Collects sim object folders. GetSimObjectsPaths picks the add-ons.cfg and simobjects.cfg
 * locations for the simulator version, then appends to the caller's list in a fixed order. That
 * order is: folders registered through AddLocalSimObjectsPath, then SimObjectPaths lines from the
 * [Main] section of the simulator config, then the active entries and packages of simobjects.cfg
 * and of both add-ons.cfg files. Duplicates are not removed. GetEncoding here checks only
 * byte-order marks, unlike the content-based detection in SceneryFinder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Ude;
using System.Xml.Serialization;


namespace BellaRia {
	
	/// <summary>
	/// Description of Simulator.
	/// </summary>
	public class Simulator {
		
		
		/// simulator's type: P3D, ...
		private SIMULATOR type;
		/// path where simulator is installed in file system, loaded from registry HKEY_LOCAL_MACHINE
		public string SimDirectory;
		public string ProgramDataFolder;
		public string AppDataRoamingFolder;
		
		public ConfigFile simConfigFile;
		
		public AddOnConfig objectsConfigFile;       // e.g. simobjects.cfg
		public AddOnConfig discoveredAddons;        // add-ons.cfg in the roaming application data folder, prepar3d specific
		public AddOnConfig installedAddons;         // add-ons.cfg in the program data folder, prepar3d specific
		
		
		/// <summary>
		/// Filled only by AddLocalSimObjectsPath and copied out first by GetSimObjectsPaths.
		/// </summary>
		private List<string> localPaths = new List<string>();      // paths added via AddLocalSimObjectsPath
		
		public Simulator(SIMULATOR type, string installPath, string configFile) {
			this.SimDirectory = installPath;
			simConfigFile = new ConfigFile(configFile);
			this.type = type;
		}
		
		
		public Simulator(SIMULATOR type, string installPath, string programDataPath, string appDataPath, string configFile) {
			this.SimDirectory = installPath;
			simConfigFile = new ConfigFile(configFile);
			ProgramDataFolder = programDataPath;
			AppDataRoamingFolder = appDataPath;
			this.type = type;
		}
		
		// retrieve all path config locations from installation
		public void GetSimObjectsPaths(List<string> retList) {
			// The supported versions differ only in the folder name under Lockheed Martin. For any
			// other type, the three AddOnConfig fields keep their previous values, initially null,
			// and AddPathsFromAddonCfg skips them.
			if (type == SIMULATOR.P3D_V2) {
				string addon = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Lockheed Martin"), @"Prepar3D v2"), @"add-ons.cfg");
				
				discoveredAddons = new AddOnConfig(addon, GetEncoding(addon));
				
				string progFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Lockheed Martin"), @"Prepar3D v2");
				
				addon = Path.Combine(progFolder, @"add-ons.cfg");
				installedAddons = new AddOnConfig(addon, GetEncoding(addon));
				
				addon = Path.Combine(progFolder, @"simobjects.cfg");
				objectsConfigFile = new AddOnConfig(addon, GetEncoding(addon));
			} if (type == SIMULATOR.P3D_V3) {
				string addon = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Lockheed Martin"), @"Prepar3D v3"), @"add-ons.cfg");
				
				discoveredAddons = new AddOnConfig(addon, GetEncoding(addon));
				
				string progFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Lockheed Martin"), @"Prepar3D v3");
				
				addon = Path.Combine(progFolder, @"add-ons.cfg");
				installedAddons = new AddOnConfig(addon, GetEncoding(addon));
				
				addon = Path.Combine(progFolder, @"simobjects.cfg");
				objectsConfigFile = new AddOnConfig(addon, GetEncoding(addon));
			} else if (type == SIMULATOR.P3D_V4) {
				string addon = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Lockheed Martin"), @"Prepar3D v4"), @"add-ons.cfg");
				
				discoveredAddons = new AddOnConfig(addon, GetEncoding(addon));
				
				string progFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Lockheed Martin"), @"Prepar3D v4");
				
				addon = Path.Combine(progFolder, @"add-ons.cfg");
				installedAddons = new AddOnConfig(addon, GetEncoding(addon));
				
				addon = Path.Combine(progFolder, @"simobjects.cfg");
				objectsConfigFile = new AddOnConfig(addon, GetEncoding(addon));
			}
			
			retList.AddRange(localPaths);
			
			// Each helper returns without adding anything when its file is missing, so a missing
			// config only shortens the list.
			AddPathsFromConfigFile(retList);
			AddPathsFromAddonCfg(objectsConfigFile, retList);
			AddPathsFromAddonCfg(discoveredAddons, retList);
			AddPathsFromAddonCfg(installedAddons, retList);
		}
		
		public void AddLocalSimObjectsPath(string subdir)
		{
			var outLocation = subdir;
			// A null argument yields the simulator directory itself, since combining SimDirectory
			// with an empty relative path gives SimDirectory.
			if (outLocation == null) {
				outLocation = "";
			}
			if (!Path.IsPathRooted(outLocation)) {
				outLocation = Path.Combine(SimDirectory, outLocation);
			}
			// Only existing directories are stored; others are dropped without notice.
			if (Directory.Exists(outLocation)) {
				localPaths.Add(outLocation);
			}
		}
		
		
		// retrieve all SimObjectPaths entries from the [Main] section of the simulator's config file
		
		void AddPathsFromConfigFile(List<string> retList) {
			if (simConfigFile == null || simConfigFile.fileName == null || !File.Exists(simConfigFile.fileName)) return;
			
			simConfigFile.ReadData();
			CfgSection main = simConfigFile.GetSection("[Main]");
			if (main != null) {
				foreach (string w in main.body) {
					// Matches any line containing SimObjectPaths in any letter case. For example,
					// SimObjectPaths.0=SimObjects\Airplanes resolves to
					// SimDirectory\SimObjects\Airplanes. Only the text between the first and
					// second '=' is used, and anything from // onward is cut off.
					if (w.ToLower().Contains("SimObjectPaths".ToLower())) {
						string[] items = w.Split('=');
						string outLocation = items[1].Trim();
						if (outLocation.Contains("//")) {
							outLocation = outLocation.Substring(0, outLocation.IndexOf("//"));
						}
						if (!Path.IsPathRooted(outLocation)) {
							outLocation = Path.Combine(SimDirectory, outLocation);
						}
						// Nonexistent folders are skipped here, while paths from add-on configs
						// are added without this check.
						if (Directory.Exists(outLocation)) {
							retList.Add(outLocation);
						}
					}
				}
			}
		}
		
		/// retrieve paths for installed packages and their simobject elements
		void AddPathsFromAddonCfg(AddOnConfig addcfg, List<string> retList) {
			if (addcfg == null || addcfg.filename == null || !File.Exists(addcfg.filename)) return;
			
			addcfg.ReadData();
			
			/*
			 [Package.0]
			 Path=A2A_ReplayList_DE_Part_1
			 Active=TRUE
			 Required=FALSE
			 
			 [Package.69]
			 Path=General/w2xp630f-fest-w-se-01
			 Title=LY2A RMK PARIS 630 FL LEG SE HST
			 Active=FALSE
			 Required=TRUE
			 */
			
			foreach (var m in addcfg.packages) {
				// Inactive packages contribute nothing, including their add-on.xml components.
				if (m.Active) {
					string p = null;
					// Entry sections give a path relative to the simulator directory unless it is
					// rooted, so Path=SimObjects\Boats becomes SimDirectory\SimObjects\Boats.
					if (m.type.ToLower().Contains("Entry".ToLower())) {
						p = m.Path;
						if (!Path.IsPathRooted(p)) {
							p = Path.Combine(SimDirectory, p);
						}
						retList.Add(p);
					}
					
					// Package sections are read through their add-on.xml, and a package without
					// one contributes nothing. Deserialization errors are not caught here and
					// leave GetSimObjectsPaths.
					if (m.type.ToLower().Contains("Package".ToLower())) {
						string xmlPath = Path.Combine(m.Path, "add-on.xml");
						
						// they have an XML and contents of SimObjects need a readout
						if (File.Exists(xmlPath)) {
							XmlSerializer ser = new XmlSerializer(typeof(AddOnXml));
							using (StreamReader reader = new StreamReader(xmlPath)) {
								AddOnXml addon = (AddOnXml)ser.Deserialize(reader);
								foreach (var comp in addon.components) {
									if (comp.Category.ToLower().Equals("simobjects")) {
										p = comp.Path;
										if (!Path.IsPathRooted(p)) {
											// A component's relative Path is resolved against the
											// package folder, not the simulator directory.
											p = Path.Combine(m.Path, p);
										}
										retList.Add(p);
									}
								}
							}
						}
					}
				}
			}
		}
		
		public Encoding GetEncoding(string filename) {
			if (!File.Exists(filename)) return Encoding.Default;
			
			// Compares the first four bytes with the byte-order marks of UTF-7, UTF-8, UTF-16
			// little and big endian, and UTF-32. A file without a mark gets the system default
			// encoding, as a missing file does.
			var Buffer = new byte[4];
			
			using (var FileToRead = new FileStream(filename, FileMode.Open, FileAccess.Read))
				FileToRead.Read(Buffer, 0, 4);
			
			if (Buffer[0] == 0x2b && Buffer[1] == 0x2f && Buffer[2] == 0x76) return Encoding.UTF7;
			if (Buffer[0] == 0xef && Buffer[1] == 0xbb && Buffer[2] == 0xbf) return Encoding.UTF8;
			if (Buffer[0] == 0xff && Buffer[1] == 0xfe) return Encoding.Unicode; //UTF-16LE
			if (Buffer[0] == 0xfe && Buffer[1] == 0xff) return Encoding.BigEndianUnicode; //UTF-16BE
			if (Buffer[0] == 0 && Buffer[1] == 0 && Buffer[2] == 0xfe && Buffer[3] == 0xff) return Encoding.UTF32;
			return Encoding.Default;
		}		
	}
}
