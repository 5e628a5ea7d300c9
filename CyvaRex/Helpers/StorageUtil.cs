/*
 * Collects candidate storage root paths from environment variables, the app's external files
 * directories and a list of known mount points. When EMULATED_STORAGE_TARGET is set, that path is
 * used. Otherwise the roots come from the external files directories on API 23 and up, and from
 * EXTERNAL_STORAGE or whichever known paths exist on older versions. SECONDARY_STORAGE entries are
 * added in every case. A hash set drops duplicates, so the order of the result is not defined.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Text;
using Java.IO;
using Java.Lang;
using File = Java.IO.File;

namespace CyvaRex.Helpers
{
    public class StorageUtil
    {
        /// <summary>
        /// These environment variables are read once, when the class is initialized.
        /// </summary>
        static readonly string EXTERNAL_STORAGE = JavaSystem.Getenv("EXTERNAL_STORAGE");
        static readonly string SECONDARY_STORAGES = JavaSystem.Getenv("SECONDARY_STORAGE");
        static readonly string EMULATED_STORAGE_TARGET = JavaSystem.Getenv("EMULATED_STORAGE_TARGET");

        /// <summary>
        /// Probed only below API 23, and only when EXTERNAL_STORAGE is empty.
        /// </summary>
        static readonly string[] KNOWN_PHYSICAL_PATHS = new string[]
        {
            "/storage/sdcard0",
            "/storage/sdcard1",  //Motorola Xoom
            "/storage/extsdcard",  //Samsung SGS3
            "/storage/sdcard0/external_sdcard",  //User request
            "/mnt/extsdcard",
            "/mnt/sdcard/external_sd",  //Samsung SGS2
            "/mnt/sdcard/ext_sd",  //Samsung SGS3?
            "/mnt/external_sd",
            "/mnt/media_rw/sdcard1",  //4.4.2 on S3 Mini
            "/removable/microsd",  //Asus transformer prime
            "/mnt/emmc",
            "/storage/external_SD",  //LG
            "/storage/ext_sd",  //HTC One Max
            "/storage/removable/sdcard1",  //Sony Xperia Z1
            "/data/sdext",
            "/data/sdext2",
            "/data/sdext3",
            "/data/sdext4",
            "/sdcard1",  //Sony Xperia Z
            "/sdcard2",  //HTC One M8s?
            "/storage/microsd"  //ASUS ZenPad Z8s?
        };
        public static string[] GetStorageDirectories(Context context)
        {
            HashSet<string> directories = new HashSet<string>();
            if (!TextUtils.IsEmpty(EMULATED_STORAGE_TARGET))
                directories.Add(GetEmulatedStorageTarget());
            else
                directories.UnionWith(GetExternalStorage(context));

            directories.UnionWith(GetAllSecondaryStorages());

            return directories.ToArray();
        }

        static HashSet<string> GetExternalStorage(Context context)
        {
            HashSet<string> directories = new HashSet<string>();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                File[] externalCacheDirs = GetExternalFilesDirs(context, null);
                foreach (var file in externalCacheDirs)
                {
                    if (file != null)
                    {
                        string path = file.AbsolutePath;

                        // Keeps the part before "Android/data". For example,
                        // "/storage/emulated/0/Android/data/app/files" gives
                        // "/storage/emulated/0/", with its trailing slash.
                        string directory = path.Substring(0, path.IndexOf("Android/data"));

                        directories.Add(directory);
                    }
                }
            }
            else
            {
                if (TextUtils.IsEmpty(EXTERNAL_STORAGE))
                {
                    directories.UnionWith(GetAvailablePhysicalPaths());
                }
                else
                    directories.Add(EXTERNAL_STORAGE);
            }

            return directories;
        }

        /// <summary>
        /// Appends the last folder of the primary external storage path only when that folder is
        /// non-empty and not all digits. "/storage/emulated/0" ends in "0", so the bare target is
        /// returned; "/storage/emulated/legacy" would give the target plus "/legacy". Below API 17
        /// the bare target is always returned.
        /// </summary>
        static string GetEmulatedStorageTarget()
        {
            string rawStorageId = "";
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
            {
                string path = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                var folders = path.Split("/");
                string lastFolder = folders[folders.Length - 1];

                bool isDigit = TextUtils.IsDigitsOnly(lastFolder);
                if (!TextUtils.IsEmpty(lastFolder) && !isDigit)
                {
                    rawStorageId = lastFolder;
                }
            }
            if (TextUtils.IsEmpty(rawStorageId))
                return EMULATED_STORAGE_TARGET;
            else
                return EMULATED_STORAGE_TARGET + "/" + rawStorageId;
        }

        static string[] GetAllSecondaryStorages()
        {
            if (!TextUtils.IsEmpty(SECONDARY_STORAGES))
            { 
                // For example, "/storage/sdcard1:/storage/usb" yields two paths; an unset or empty
                // variable yields none.
                return SECONDARY_STORAGES.Split(':');
            }

            return new string[] { };
        }

        static List<string> GetAvailablePhysicalPaths()
        {
            List<string> availablePhysicalPaths = new List<string>();
            foreach (var path in KNOWN_PHYSICAL_PATHS)
            {
                // A path counts if it exists as either a file or a directory.
                if (System.IO.File.Exists(path) || System.IO.Directory.Exists(path))
                    availablePhysicalPaths.Add(path);
            }

            return availablePhysicalPaths;
        }

        /// <summary>
        /// From API 19 this returns one directory per storage volume. Before that it returns only
        /// the primary one, in a one-element array whose element may be null, which the caller
        /// skips.
        /// </summary>
        static File[] GetExternalFilesDirs(Context context, string type)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                return context.GetExternalFilesDirs(type);
            }
            else
            {
                return new [] {context.GetExternalFilesDir(type)};
            }
        }
    }
}
