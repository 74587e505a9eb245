using System;
using Android.Content;
using Android.Preferences;

namespace Velrenia.Helper
{
    /// <summary>
    /// Gives the folder where dictations are kept: the volume chosen in the settings' "Stockage"
    /// ("0" the phone's memory, "1" the SD card), or the phone's memory when that volume is absent.
    /// </summary>
    class Source
    {
        public string Device(Context context)
        {
            Java.IO.File[] dirs = context.GetExternalFilesDirs(null);
            int volume = Convert.ToInt32(PreferenceManager.GetDefaultSharedPreferences(context).GetString("Stockage", "0"));

            return (volume < dirs.Length && dirs[volume] != null ? dirs[volume] : dirs[0]).AbsolutePath;
        }
    }
}
