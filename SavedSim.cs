/*
 * Moves a saved flight to a new ground position by rewriting its latitude, longitude, heading,
 * altitude and on-ground entries. SavedSimText does this in a key=value text file and SavedSimXml
 * in the SimVars.0 section of an XML file. Both set altitude to 0 and the on-ground flag to True,
 * format the values through Definitions.Instance, and overwrite the file in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace BellaRia
{
    /// <summary>
    /// The caller must fill body with the file's lines before calling SetNewPosition. The
    /// constructor reads nothing, and an empty body writes an empty file.
    /// </summary>
    public class SavedSimText
    {
        public string fileName;
        public List<string> body = new List<string>();

        public SavedSimText(string filename)
        {
            fileName = filename;
        }

        public void SetNewPosition(GeoLocation loc)
        {
            // Overwrites the file using Encoding.Default. Keys are matched after trimming and
            // lowering case, so indented or lower-case keys are replaced too, but the new line is
            // written without the indentation.
            StreamWriter writer = new StreamWriter(fileName, false, Encoding.Default);
            foreach (string lineOfFile in body)
            {
                string line = lineOfFile;
                if (line.ToLower().Trim().StartsWith("Latitude=".ToLower()))
                {
                    writer.WriteLine("Latitude=" + Definitions.Instance.GetLatStr(loc.Latitude));
                    continue;
                }
                if (line.ToLower().Trim().StartsWith("Longitude=".ToLower()))
                {
                    writer.WriteLine("Longitude=" + Definitions.Instance.GetLonStr(loc.Longitude));
                    continue;
                }
                if (line.ToLower().Trim().StartsWith("Altitude=".ToLower()))
                {
                    writer.WriteLine("Altitude=0");
                    continue;
                }
                if (line.ToLower().Trim().StartsWith("Heading=".ToLower()))
                {
                    // Non-negative headings get an explicit plus sign and 14 decimals in
                    // Definitions.Instance.culture. For example, 90.5 becomes "+90.50000000000000"
                    // under a culture that uses '.' as the decimal separator.
                    writer.WriteLine("Heading=" + (loc.Heading>=0.0 ? "+" : "") + Math.Round(loc.Heading, 14).ToString("F14", Definitions.Instance.culture));
                    continue;
                }                 
                if (line.ToLower().Trim().StartsWith("SimOnGround=".ToLower()))
                {
                    writer.WriteLine("SimOnGround=True");
                    continue;
                }
                writer.WriteLine(line); // write line as it was before
            }
            writer.Close();
        }
    }

    /// <summary>
    /// Loads the whole XML document when constructed. SetNewPosition edits it in memory and then
    /// saves it back to the same file.
    /// </summary>
    public class SavedSimXml
    {
        XmlDocument fltdoc;
        string fileName;

        public SavedSimXml(string filename)
        {
            fileName = filename;
            // FileShare.ReadWrite lets the file be opened even while another process holds it open
            // for writing.
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true))
                {
                    fltdoc = new XmlDocument();
                    // With no resolver, external DTDs and entities are not fetched while loading.
                    fltdoc.XmlResolver = null;
                    fltdoc.Load(reader);
                }
            }
        }

        public void SetNewPosition(GeoLocation loc)
        {
            XmlNodeList sections = fltdoc.SelectNodes("/SimBase.Document/Flight.Sections/Section");
            foreach (XmlElement section in sections)
            {
                // Only the section named exactly "SimVars.0", with case significant, is changed.
                if (section.GetAttribute("Name").Equals("SimVars.0"))
                {
                    List<XmlNode> newNodes = new List<XmlNode>();
                    XmlNodeList properties = section.SelectNodes("Property");
                    // The properties are copied first so that the removals done by
                    // ChangeNodeProperty do not disturb the loop that walks them.
                    List<XmlElement> propertyList = new List<XmlElement>();
                    foreach (XmlElement p in properties)
                        propertyList.Add(p);
                    foreach (XmlElement property in propertyList)
                    {
                        if (property.GetAttribute("Name").Equals("Latitude"))
                        {
                            newNodes.Add(ChangeNodeProperty(section, property, "Latitude", Definitions.Instance.GetLatStr(loc.Latitude)));
                        }
                        if (property.GetAttribute("Name").Equals("Longitude"))
                        {
                            newNodes.Add(ChangeNodeProperty(section, property, "Longitude", Definitions.Instance.GetLonStr(loc.Longitude)));
                        }
                        if (property.GetAttribute("Name").Equals("Altitude"))
                        {
                            newNodes.Add(ChangeNodeProperty(section, property, "Altitude", "0"));
                        }
                        if (property.GetAttribute("Name").Equals("Heading"))
                        {
                            newNodes.Add(ChangeNodeProperty(section, property, "Heading", (loc.Heading >= 0.0 ? "+" : "") + Math.Round(loc.Heading, 14).ToString("F14", Definitions.Instance.culture)));
                        }
                        if (property.GetAttribute("Name").Equals("SimOnGround"))
                        {
                            newNodes.Add(ChangeNodeProperty(section, property, "SimOnGround", "True"));
                        }
                    }
                    // New properties are appended after the loop, so the replaced entries move to
                    // the end of the section in the order they were found.
                    foreach (XmlNode newNode in newNodes)
                        section.AppendChild(newNode);
                }
            }

            // Encoding.UTF8 writes a byte order mark at the start of the saved file.
            StreamWriter writer = new StreamWriter(fileName, false, Encoding.UTF8);
            fltdoc.Save(writer);
            writer.Close();
        }

        /// <summary>
        /// Removes the old property from section at once but does not insert the new one; the
        /// caller appends it. The new element carries only the Name and Value attributes.
        /// </summary>
        private XmlNode ChangeNodeProperty(XmlElement section, XmlElement property, string name, string newValue)
        {
            section.RemoveChild(property);
            XmlElement newElement = (XmlElement)fltdoc.CreateNode(XmlNodeType.Element, "Property", "");
            newElement.SetAttribute("Name", name);
            newElement.SetAttribute("Value", newValue);
            return (XmlNode)newElement;
        }
    }
}
