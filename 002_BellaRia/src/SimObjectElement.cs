/*
 * Holds one simobjects.cfg style entry. AddLine takes the lines after a header, keeps them in body
 * and picks out Title, Path, Active and Required. WriteToSimObjectsCfg writes those four values
 * back under a numbered Entry header.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BellaRia
{
	/// <summary>
	/// Description of SimObjectElement.
	/// </summary>
	public class SimObjectElement: IComparable<SimObjectElement>
	{
		private List<string> body = new List<string>();
		
		public string Package;
		public string Title;
		public string Path;
		public bool Active;
		public bool Required;
		
		public AddonPackage packageRef;
		public AddonComponent componentRef;
		
		public SimObjectElement(string package)
		{
			this.Package = package;
		}
		
		public bool AddLine( string line)
		{
			// A false result ends the entry: null marks the end of input, and a line whose first
			// character is '[' starts the next header. Lines starting with // are always accepted.
			if (line == null) {
				return false;
			}
			if (!line.Trim().StartsWith("//")) {
				if (line.StartsWith("[")) {
					return false;
				}
			}
			body.Add(line);
			
			// Keys match by prefix in any letter case, and the value is the text after the first
			// '=', so a matching line without '=' throws. Active and Required are true only when
			// their value begins with true.
			if (line.ToLower().StartsWith("Title".ToLower())) {
				Title = line.Split('=')[1].Trim();
			}
			
			if (line.ToLower().StartsWith("Path".ToLower())) {
				Path = line.Split('=')[1].Trim();
			}
			if (line.ToLower().StartsWith("Active".ToLower())) {
				string[] items = line.Split('=');
				string k = items[1].Trim();
				
				if (k != null && k.ToLower().StartsWith("true")) {
					Active = true;
				} else {
					Active = false;
				}
			}
			if (line.ToLower().StartsWith("Required".ToLower())) {
				string[] items = line.Split('=');
				string k = items[1].Trim();
				if (k != null && k.ToLower().StartsWith("true")) {
					Required = true;
				} else {
					Required = false;
				}
			}
			
			return true;
		}
		
		int IComparable<SimObjectElement>.CompareTo(SimObjectElement other)
		{
			return Package.CompareTo(other.Package);
		}

		public void WriteToSimObjectsCfg(StreamWriter writer, int index)
		{
			writer.WriteLine("[Entry." + index + "]");
			writer.WriteLine("Title=" + Title);
			writer.WriteLine("Path=" + Path);
			writer.WriteLine("Active=" + ((Active) ? "TRUE" : "FALSE"));
			writer.WriteLine("Required=" + ((Required) ? "TRUE" : "FALSE"));
		}
	}
}
