using System;
using System.IO;
using QUALERIO.Function.Properties;

namespace FunctionCore
{
    /// <summary>
    /// Settings that the engine derives or keeps for the pages.
    /// </summary>
    public static class SettingsClass
    {
        /// <summary>
        /// Logging switched on; kept across starts.
        /// </summary>
        public static bool LogGui
        {
            get { return Settings.Default.LogGui; }
            set
            {
                Settings.Default.LogGui = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Folder of the log files.
        /// </summary>
        public static string LogDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "QUALERIO", "Logs"); }
        }

        /// <summary>
        /// Whole drives may be chosen for erasing.
        /// </summary>
        public static bool Policy_AllowDriveErase
        {
            get { return Settings.Default.PolicyAllowDriveErase; }
        }

        /// <summary>
        /// Volumes may be chosen for erasing.
        /// </summary>
        public static bool Policy_AllowVolumeErase
        {
            get { return Settings.Default.PolicyAllowVolumeErase; }
        }

        /// <summary>
        /// True when the analysis looks for unsafely deleted data in free space: the scan is on
        /// and at least one free-space wiping option would clean what it finds.
        /// </summary>
        public static bool GetAnalyseSettingForUnsafeDeletedFiles()
        {
            return Settings.Default.ScanFreeSpace
                && (Settings.Default.EraseFreeSpace || Settings.Default.EraseClusterTips || Settings.Default.EraseMFT);
        }
    }
}
