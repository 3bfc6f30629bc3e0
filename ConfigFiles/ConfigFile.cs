/*
 * Base class holding the state that CamerasCfg reads and writes, plus a category lookup.
 */
using System.Collections.Generic;

namespace BellaRia.ConfigFiles
{
    public class ConfigFile
    {
        public string fileName;
        public List<Category> categories;
        public List<CameraDefinition> cameraDefinitions;
        public List<string> body;

        /// <summary>
        /// Returns the first category whose name matches exactly, case-sensitively, or null when
        /// none does; categories must already be set.
        /// </summary>
        protected Category GetCategory(string name)
        {
            Category found = null;
            foreach (Category cat in categories)
            {
                if (cat.catName.Equals(name))
                {
                    found = cat;
                    break;
                }
            }
            return found;
        }
    }
}
