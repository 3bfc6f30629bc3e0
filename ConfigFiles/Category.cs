/*
 * Groups camera definitions that share a category name; CamerasCfg creates each instance and fills
 * in cycleHidden and cameraCount.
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
            this.cycleHidden = true;
            this.cameraCount = 0;
            this.initialIndex = 0;
        }
    }
}
