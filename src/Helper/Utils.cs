/*
 * Provides the file and media helpers used by the recording screen: listing image, video and audio
 * files, ordering numbered segment files, renaming, deleting and media-scanning files, reading
 * video durations, and tinting image buttons. Instance methods use the Context given at
 * construction for toasts, for starting MainActivity and for MediaScannerConnection; the static
 * listing and button methods need none. Renames, deletes and text writes are each followed by a
 * scan of the affected path so the device media index reflects the change. Trier, decalerZImage
 * and renomerALLimages read numbers and time stamps out of file names by splitting on '-' and '.'.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Plugin.Connectivity;
using String = System.String;

namespace Velrenia.Helper
{
    class Utils
    {

        /// <summary>
        /// Used for toasts, for starting MainActivity in Home and for every ScanFile call.
        /// </summary>
        private readonly Context _context;

        public Utils(Context context)
        {
            _context = context;
        }


        /// <summary>
        /// ClearTop removes any activities above an existing MainActivity in the task, so the user
        /// returns to it instead of stacking a new screen.
        /// </summary>
        public void Home()
        {

        	Intent i = new Intent(_context,typeof(MainActivity));
        	i.AddFlags(ActivityFlags.ClearTop);
        	i.AddCategory(Intent.CategoryHome);
			_context.StartActivity(i);

        }
        /*
           * Reading file paths from SDCard
           */
        public List<string> getFilePaths()
        {
            // Only paths whose extension is in AppConstant.FILE_EXTN are added; for a missing or
            // empty directory the list stays empty and a long toast explains why.
            List<string> filePaths = new List<string>();

            // The external storage root followed by the separator and PHOTO_ALBUM, for example the
            // root plus "/NAT".
            Java.IO.File directory = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory + Java.IO.File.Separator + AppConstant.PHOTO_ALBUM);

            // check for directory
            if (directory.IsDirectory)
            {
                // getting list of file paths
                Java.IO.File[] listFiles = directory.ListFiles();

                // Check for count
                if (listFiles.Length > 0)
                {

                    // loop through all files
                    for (int i = 0; i < listFiles.Length; i++)
                    {

                        // get file path
                        string filePath = listFiles[i].AbsolutePath;

                        // check for supported file extension
                        if (IsSupportedFile(filePath))
                        {
                            // Add image path to array list
                            filePaths.Add(filePath);
                        }
                    }
                }
                else
                {
                    // image directory is empty
                    Toast.MakeText(_context, AppConstant.PHOTO_ALBUM + " is empty. Please load some images in it !", ToastLength.Long).Show();
                }

            }
            else
            {
                Toast.MakeText(_context, "Error! " + AppConstant.PHOTO_ALBUM + " directory path is not valid! Please set the image directory name AppConstant.java class", ToastLength.Long).Show();
            }

            return filePaths;
        }

        /*
         * Check supported file extensions
         * 
         * @returns boolean
         */
        private bool IsSupportedFile(string filePath)
        {
            // Takes the text after the last '.' and compares it lower-cased, so "/a/IMG.JPG" gives
            // "jpg" and passes, while a name with no dot yields the whole path, which matches no
            // extension.
            string[] arrSplit = filePath.Split(new Char[] { '.' });
            if (AppConstant.FILE_EXTN.Contains(arrSplit[arrSplit.Length - 1].ToLower()))
            {
                return true;
            }
            return false;
        }


        /*
           * Reading file paths from SDCard
           */
        public List<string> getFilePaths(string path)
        {
            // Same filtering and toasts as getFilePaths(), but the caller passes the full
            // directory path and the toasts name it.
            List<string> filePaths = new List<string>();

            Java.IO.File directory = new Java.IO.File(path);

            // check for directory
            if (directory.IsDirectory)
            {
                // getting list of file paths
                Java.IO.File[] listFiles = directory.ListFiles();

                // Check for count
                if (listFiles.Length > 0)
                {

                    // loop through all files
                    for (int i = 0; i < listFiles.Length; i++)
                    {

                        // get file path
                        string filePath = listFiles[i].AbsolutePath;

                        // check for supported file extension
                        if (IsSupportedFile(filePath))
                        {
                            // Add image path to array list
                            filePaths.Add(filePath);
                        }
                    }
                }
                else
                {
                    // image directory is empty
                    Toast.MakeText(_context, path + " is empty. Please load some images in it !", ToastLength.Long).Show();
                }

            }
            else
            {
                Toast.MakeText(_context, "Error! " + path + " directory path is not valid! Please set the image directory name AppConstant.java class", ToastLength.Long).Show();
            }

            return filePaths;
        }


        /*
           * getting screen width
           */

        public int getScreenWidth()
        {
            Display display = _context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay;

            Point point = new Point();
            // If GetSize is missing at runtime, the NoSuchMethodError branch falls back to the
            // display's Width and Height; only the width in pixels is returned.
            try
            {
                display.GetSize(point);
            }
            catch (NoSuchMethodError ignore)
            {
                point.X = display.Width;
                point.Y = display.Height;
            }
            return point.X;
        }

        /// <summary>
        /// The duration metadata is a millisecond count as text; whole seconds go to
        /// FormatElapsedTime, so "65432" becomes 65 seconds and "01:05". Without that metadata the
        /// result is that of zero seconds.
        /// </summary>
        public string Duration(string data_source)
        {

            string duration = "durée";

            int durationInMilliseconds = 0;

            MediaMetadataRetriever mmr = new MediaMetadataRetriever();
            mmr.SetDataSource(data_source);

            duration = mmr.ExtractMetadata(MetadataKey.Duration);
            mmr.Release();

            if (duration != null)
            {
                durationInMilliseconds = System.Convert.ToInt32(duration);

            }

            return DateUtils.FormatElapsedTime(durationInMilliseconds / 1000);
        }

        /// <summary>
        /// Same lookup as Duration but returns the raw milliseconds, or 0 when the metadata is
        /// absent.
        /// </summary>
        public int duratioMillis(string data_source)
        {

            string duration = "durée";

            int durationInMilliseconds = 0;

            MediaMetadataRetriever mmr = new MediaMetadataRetriever();
            mmr.SetDataSource(data_source);

            duration = mmr.ExtractMetadata(MetadataKey.Duration);
            mmr.Release();

            if (duration != null)
            {
                durationInMilliseconds = System.Convert.ToInt32(duration);

            }

            return durationInMilliseconds;
        }

        public int Nb_Photos(string path)
        {
            // Counts .jpg files directly inside path; subfolders are not searched.
            return System.IO.Directory.GetFiles(path, "*.jpg", SearchOption.TopDirectoryOnly).Length;

        }

        /// <summary>
        /// Puts files in the order of their names, numbered segments ("2.3gpp", "10-00 01 05.jpg")
        /// by their number and before the others, so the "z" tail comes last. GetFiles gives the
        /// file system's order.
        /// </summary>
        private static String[] Trier(String[] files)
        {
            // The key is the file name up to the first '.' or '-' parsed as an integer, or
            // Int32.MaxValue when that fails; ties fall back to an ordinal compare of the full
            // path. "10.mp4", "z.mp4", "2.mp4" get keys 10, MaxValue, 2 and come out as 2, 10, z,
            // where a plain string sort would put "10" before "2".
            return files.OrderBy(f => Int32.TryParse(System.IO.Path.GetFileName(f).Split('.', '-')[0], out int n) ? n : Int32.MaxValue)
                .ThenBy(f => f, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Lists only the top-level .mp4 files, in the order they merge in.
        /// </summary>
        public static String[] All_Video(String path) //your directory..
        {

            // VideoActivity1 merges this array as given, so a "z.mp4" tail is joined after every
            // numbered segment.
            return Trier(System.IO.Directory.GetFiles(path, "*.mp4", SearchOption.TopDirectoryOnly));
        }

        public static String[] All_Audio(String path) //your directory..
        {
            return Trier(System.IO.Directory.GetFiles(path, "*.3gpp", SearchOption.TopDirectoryOnly));
        }

        public static String[] All_mp3Audio(String path) //your directory..
        {

            // Not passed through Trier, so the order is whatever GetFiles returns.
            return System.IO.Directory.GetFiles(path, "*.mp3", SearchOption.TopDirectoryOnly);
        }

        public static String[] All_Image(String path) //your directory..
        {

            // Same Trier order for .jpg; "1-00 00 05.jpg" gets key 1.
            return Trier(System.IO.Directory.GetFiles(path, "*.jpg", SearchOption.TopDirectoryOnly));
        }

        public static List<String> All_Image_list(String path) //your directory..
        {
            List<String> tlist = new List<string>();

            String[] files = Trier(System.IO.Directory.GetFiles(path, "*.jpg", SearchOption.TopDirectoryOnly));

            for (int i = 0; i < files.Length; i++)
            {
                tlist.Add(files[i]);
            }
            return tlist;
        }

        /// <summary>
        /// enable below restores Enabled and the tint but leaves Alpha as set here.
        /// </summary>
        public static void disable(ImageButton imageButton, Android.Graphics.Color color)
        {
            imageButton.Enabled = false;

            imageButton.Alpha = 100;

            imageButton.SetColorFilter(color);
        }

        public static void enable(ImageButton imageButton, Android.Graphics.Color color)
        {
            imageButton.Enabled = true;

            imageButton.SetColorFilter(color);
        }

        /// <summary>
        /// Shifts the time stamp after each name's last '-' by sec seconds, walking from the last
        /// entry to the first. With sec 10 and a name ending "-00 01 05.jpg": spaces become colons,
        /// the part before '.' is "00:01:05", 65 + 10 = 75 seconds formats as "01:15", colons
        /// become spaces, and the two-part result gets "00 " in front, giving destinationtempname +
        /// "-00 01 15.jpg".
        /// </summary>
        public void decalerZImage(String[] zimage, int sec, String destinationtempname)
        {
            for (int i = zimage.Length - 1; i > -1; i--)
            {

                String[] parties = zimage[i].Split('-');

                String suffixe = parties[parties.Length-1];

                String picsecond = suffixe.Replace(' ', ':');

                picsecond = picsecond.Split('.')[0];

                picsecond = DateUtils.FormatElapsedTime(Convert.ToInt32(TimeSpan.Parse(picsecond).TotalSeconds + sec));

                picsecond = picsecond.Replace(':', ' ');

                // FormatElapsedTime omits the hour below one hour; at 3700 seconds it gives
                // "1:01:40", which has three parts and stays "1 01 40".
                if(picsecond.Split(' ').Length == 2)
                {
                    picsecond = "00 " + picsecond;
                }

                renommer(zimage[i], destinationtempname + "-" + picsecond + ".jpg");
            }

        }

        /// Renommage
        public void renommer(string src, string dst)
        {
            // Renames with Java's File.RenameTo, then scans the destination so the media index
            // sees the new name.
            Java.IO.File fromFile = new Java.IO.File(src);
            Java.IO.File toFile = new Java.IO.File(dst);

            fromFile.RenameTo(toFile);

            String _path = toFile.AbsolutePath;

            Android.Media.MediaScannerConnection.ScanFile(this._context, new String[] { _path },
            null, null);
        }

        /// <summary>
        /// Each source keeps the text after its last '-' behind absolutedst and '-', and the new
        /// paths come back in source order: "/d/old-00 01 05.jpg" with absolutedst "/d/new" becomes
        /// "/d/new-00 01 05.jpg".
        /// </summary>
        public List<string> renomerALLimages(List<string> src, string absolutedst)
        {
            System.Console.WriteLine("renommer-->" + absolutedst);


            List<String> returer = new List<string>();

            foreach (string _src in src)
            {
                String[] tmp = _src.Split('-');

                renommer(_src, absolutedst + "-" + tmp[tmp.Length - 1]);

                System.Console.WriteLine("renommer" + _src + " en " + absolutedst + "-" + tmp[tmp.Length - 1]);

                System.Console.WriteLine("tmp1-->" + tmp[tmp.Length - 1]);

                returer.Add(absolutedst + "-" + tmp[tmp.Length - 1]);
            }

            return returer;
        }

        public void supprimer(string path)

        {
            // Deletes one file, then scans its path so the media index drops the entry.
            Java.IO.File file = new Java.IO.File(path);

            file.Delete();

            String _path = file.AbsolutePath;

            Android.Media.MediaScannerConnection.ScanFile(this._context, new String[] { _path },
            null, null);

        }

        /// <summary>
        /// Depth-first: children go before their parent because a directory must be empty before
        /// File.Delete can remove it.
        /// </summary>
        public void deleteRecursive(Java.IO.File fileOrDirectory)
        {

            if (fileOrDirectory.IsDirectory)
            {
                foreach (Java.IO.File child in fileOrDirectory.ListFiles())
                {
                    deleteRecursive(child);
                }
            }

            fileOrDirectory.Delete();


            fileOrDirectory.Delete();

            // Each recursive call scans its own path, so every deleted child is scanned too.
            String _path = fileOrDirectory.AbsolutePath;

            Android.Media.MediaScannerConnection.ScanFile(this._context, new String[] { _path },
            null, null);


        }

        /// <summary>
        /// Asks the media scanner to index the path.
        /// </summary>
        public void scanner(string path)
        {
            Java.IO.File file = new Java.IO.File(path);

            String _path = file.AbsolutePath;

            Android.Media.MediaScannerConnection.ScanFile(_context, new String[] { _path },
            null, null);

        }

        public void createTxt(string path, string filename, string content)
        {
            // With append set to true, StreamWriter adds content and a line break to the end of an
            // existing file or creates it; the using block closes the file before the scan.
            string nf = System.IO.Path.Combine(path, filename);

            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(nf, true))
            {
                writer.WriteLine(content);
            }

            Android.Media.MediaScannerConnection.ScanFile(_context, new String[] { nf },
            null, null);
        }

    }
}
