/*
 * Holds per-category state collected by CamerasCfg.ReadCfg.
 */
namespace BellaRia.ConfigFiles
{
    public class Category
    {
        public string catName;
        public bool cycleHidden;
        public int cameraCount;
        public int initialIndex;

        public Category(string catName)
        {
            this.catName = catName;
            // Starts hidden; ReadCfg clears this when any definition in the category is not
            // cycle-hidden.
            this.cycleHidden = true;
            this.cameraCount = 0;
            this.initialIndex = 0;
        }
    }
}
