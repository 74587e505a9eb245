/*
 * Lists the entries directly under /storage as StorageModel objects, marking each mounted when
 * listing its contents does not throw, and GetPhoneStorages filters that list by exact path.
 */
using System;
using Java.Lang;
using Java.IO;
using System.Collections.Generic;

namespace Velrenia.StorageClasses
{
    class StorageHelper
    {

        List<StorageModel> listfil = new List<StorageModel>();

        public List<StorageModel> GetAllDirs()
        {
            List<StorageModel> list = new List<StorageModel>();
            Java.IO.File[] fileStorage = new Java.IO.File("/storage").ListFiles();

            foreach (Java.IO.File dir in fileStorage)
            {
                StorageModel storageModel = new StorageModel();
                storageModel.Pathdir = dir.AbsolutePath;
                try
                {
                    // A directory that throws when listed gets flagged false.
                    Java.IO.File[] files = dir.ListFiles();
                    // The empty loop dereferences the listing, so a directory whose ListFiles
                    // returns null throws here and lands in the catch.
                    foreach (Java.IO.File f1 in files)
                    {
                    }
                    storageModel.Is_mounted = true;
                }
                catch (System.Exception)
                {
                    storageModel.Is_mounted = false;
                }

                list.Add(storageModel);
            }
            return list;
        }

        /// <summary>
        /// Keeps every /storage entry except the exact paths listed: the emulated storage and a
        /// USB OTG volume.
        /// </summary>
        public List<StorageModel> GetPhoneStorages()
        {
            List<StorageModel> Dir = GetAllDirs();
            string[] invalidPaths = new string[] { "/storage/emulated", "/storage/usbotg" };
            List<StorageModel> AvailablrDir = new List<StorageModel>();
            // An entry is added only when the inner loop reaches the last invalid path without a
            // break: "/storage/emulated" breaks at index 0, "/storage/usbotg" breaks at index 1
            // before the add, and any other path is added once at index 1.
            for (int counter = 0; counter < Dir.Count; counter++)
            {
                for (int counter2 = 0; counter2 < invalidPaths.Length; counter2++)
                {
                    if (Dir[counter].Pathdir == invalidPaths[counter2])
                    {
                        break;
                    }
                    if (counter2 == invalidPaths.Length - 1)
                    {
                        AvailablrDir.Add(Dir[counter]);
                    }

                }

            }
            return AvailablrDir;
        }
    }
}
