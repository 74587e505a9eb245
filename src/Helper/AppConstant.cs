using System.Collections.Generic;

namespace Velrenia.Helper
{
    /// <summary>
    /// Settings used by the image helpers in Utils.
    /// </summary>
    public class AppConstant
    {
        public AppConstant()
        {
        }

        // Number of columns of Grid View
        public static int NUM_OF_COLUMNS = 3;

        // Gridview image padding
        public static int GRID_PADDING = 8; // in dp

        // SD card image directory
        public static string PHOTO_ALBUM = "NAT";

        // supported file formats
        public static List<string> FILE_EXTN = new List<string>(new string[] { "jpg", "jpeg", "png" });
    }
}
