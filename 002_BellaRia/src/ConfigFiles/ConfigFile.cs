/*
 * Shared state for configuration files: the file name, parsed categories and camera definitions,
 * and the unparsed body lines.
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
        /// Linear, case-sensitive search by name that returns the first match or null; categories
        /// must be set first, as ReadCfg does.
        /// </summary>
        protected Category GetCategory(string name)
        {
            Category cat = null;
            foreach (Category c in categories)
            {
                if (c.catName.Equals(name))
                {
                    cat = c;
                    break;
                }
            }
            return cat;
        }
    }
}
