using System;
using System.Collections.Generic;

namespace BellaRia
{
    /// <summary>
    /// This element reflects a single section in the simobjects.cfg-file.
    /// </summary>
    public class SimObjectElement : IComparable<SimObjectElement>
    {

        /// <summary>
        /// Raw lines of the section, excluding the header line passed in before.
        /// </summary>
        private List<string> body = new List<string>(); //here the content of the element is stored, encapsulating the [Entry.n] or [Data] entry

        //the following parameters are extracted and store as public members
        public string Package;
        public string Title;
        public string Path;
        public bool Active;
        public bool Required;

        //references
        public AddonPackage packageRef;
        public AddonComponent componentRef;

        public SimObjectElement(string package)
        {

            this.Package = package;
        }

        /// <summary>
        /// Returns false on null or on a line that starts with '[' in the first column, which marks
        /// the next section. Any other line is stored and returns true.
        /// </summary>
        public bool AddLine(string line)
        {

			//detect end of element (next element begins or empty line encountered)
			if(line==null){
				return false;
			}
			if (!line.Trim().StartsWith("//") && line.StartsWith("[")){
				return false;
			}

			//add the line to the body
			
            body.Add(line);

            //detect title
            if (line.ToLower().StartsWith("Title".ToLower()))
            {
                // Keys match by prefix, case-insensitively. The value is the text between the
                // first and second '='. A matching line without '=' throws
                // IndexOutOfRangeException.
                Title = line.Split('=')[1].Trim();
            }

            //detect path
            if (line.ToLower().StartsWith("Path".ToLower()))
            {
                Path = line.Split('=')[1].Trim();
            }

            

            //detect flag whether it is active
            if (line.ToLower().StartsWith("Active".ToLower()))
            {
                string s = line.Split('=')[1].Trim();

                // Any value beginning with "true", in any case, counts as set. Every other value
                // clears the flag.
                if (s != null && s.ToLower().StartsWith("true"))
                {
                    Active = true;
                }
                else
                {
                    Active = false;
                }
            }

            //detect flag whether it is required
            if (line.ToLower().StartsWith("Required".ToLower()))
            {
                string s = line.Split('=')[1].Trim();

                if (s != null && s.ToLower().StartsWith("true"))
                {
                    Required = true;
                }
                else
                {
                    Required = false;
                }
            }

            //always return true, because due to the state machine above an element that contains LF characters in the middle
            //will result in several elements
            return true;
        }



        //compare two elements of the type SimObjectElement based on the package (used for automatic sorting)
        int System.IComparable<SimObjectElement>.CompareTo(SimObjectElement other)
        {
            // Sorting uses the culture-aware string comparison of Package. A null Package throws.
            return this.Package.CompareTo(other.Package);
        }


        //this function writes the element to a file that is already open
        public void WriteToSimObjectsCfg(System.IO.StreamWriter writer, int index)
        {

            //write the section header

            writer.WriteLine("[Entry." + index + "]");

            //write the mandatory entries

            writer.WriteLine("Title=" + this.Title);
            writer.WriteLine("Path=" + this.Path);
            // Flags are written as upper-case TRUE or FALSE.
            writer.WriteLine("Active=" + (this.Active ? "TRUE" : "FALSE"));
            writer.WriteLine("Required=" + (this.Required ? "TRUE" : "FALSE"));
        }
    }

}
