/*
 * Typed static accessors over the settings plugin's key-value store, each with its own key and
 * default. It also checks whether a given package is installed and reads a color from the platform
 * resources. Getters that catch errors return their default when reading fails. The file history
 * list is stored as a serialized string and rebuilt on every read.
 */
using System;
using Android.Content.PM;
using Android.Graphics;
using AndroidX.Core.Content;
using CyvaRex.Serialization;

namespace CyvaRex.Helpers
{
    public static class Settings
    {
        private static Plugin.Settings.Abstractions.ISettings AppSettings => Plugin.Settings.CrossSettings.Current;

        /// <summary>
        /// Resolved once, when the class is first used, and shared by the subtitle list adapter for
        /// timecodes and default text color.
        /// </summary>
        public static readonly Color DefaultTimecodeColor = new Color(
            ContextCompat.GetColor(
                Android.App.Application.Context,
                Android.Resource.Color.SecondaryTextDark));

        #region FilePickerLocation

        private const string FilePickerLocationKey = "filePickerLocation";
        private static readonly string FilePickerLocationDefault = Android.OS.Environment.ExternalStorageDirectory.ToString();

        public static string FilePickerLocation
        {
            get => AppSettings.GetValueOrDefault(FilePickerLocationKey, FilePickerLocationDefault);
            set => AppSettings.AddOrUpdateValue(FilePickerLocationKey, value);
        }

        #endregion

        #region FileHistoryList

        private const string FileHistoryListKey = "fileHistoryList";
        /// <summary>
        /// The default is a serialized empty list, so a missing key reads as an empty list.
        /// </summary>
        private static readonly string FileHistoryListDefault = StringSerializer.SerializeAsString(new System.Collections.Generic.List<string>());

        /// <summary>
        /// Each get returns a new list, so adding to it stores nothing until the whole list is
        /// assigned back. A stored value that fails to deserialize reads as an empty list.
        /// </summary>
        public static System.Collections.Generic.List<string> FileHistoryList
        {
            get
            {
                try
                {
                    var gotVal = AppSettings.GetValueOrDefault(FileHistoryListKey, FileHistoryListDefault);

                    return StringSerializer.DeserializeAs<System.Collections.Generic.List<string>>(gotVal);
                }
                catch
                {
                    return new System.Collections.Generic.List<string>();
                }
            }
            set => AppSettings.AddOrUpdateValue(FileHistoryListKey, StringSerializer.SerializeAsString(value));
        }

        #endregion

        #region AutosaveInterval

        private const string AutosaveIntervalKey = "autosaveInterval";
        private const int AutosaveIntervalDefault = 5;

        public static int AutosaveInterval
        {
            get
            {
                try
                {
                    return AppSettings.GetValueOrDefault(AutosaveIntervalKey, AutosaveIntervalDefault);
                }
                catch
                {
                    return AutosaveIntervalDefault;
                }
            }
            set => AppSettings.AddOrUpdateValue(AutosaveIntervalKey, value);
        }

        #endregion

        #region LicenseInstalled

        /// <summary>
        /// GetPackageInfo throws when the package is not installed, and the catch turns that into
        /// false.
        /// </summary>
        public static bool IsLicenseAppInstalled
        {
            get
            {
                try
                {
                    PackageManager pm = Android.App.Application.Context.PackageManager; 
                    var info = pm.GetPackageInfo("com.example.subtitleToolLicense", 0); 
                    return info != null; 
                } 
                catch
                {
                    return false; 
                } 
            }
        }
        #endregion
        #region RanBefore

        private const string RanBeforeKey = "ranBefore";
        private const bool RanBeforeDefault = false;

        /// <summary>
        /// Reads false if the flag was never stored or if reading fails.
        /// </summary>
        public static bool RanBefore
        {
            get
            {
                try
                {
                    return AppSettings.GetValueOrDefault(RanBeforeKey, RanBeforeDefault);
                }
                catch
                {
                    return false;
                }
            }
            set => AppSettings.AddOrUpdateValue(RanBeforeKey, value);
        }

        #endregion


    }
}
