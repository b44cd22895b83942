using System;
using System.Configuration;
using System.IO;

namespace QUALERIO.Function.Properties
{
    /// <summary>
    /// The user settings of the program, kept across starts in user.config.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        #region Instance

        /// <summary>The one settings object.</summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Creates the folder that user.config is saved in (missing in a fresh home outside Windows)
        /// before the settings first find their file, so that saving them finds it.
        /// </summary>
        private Settings()
        {
            try
            {
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Unwritable, the settings are still read; only saving them fails.
            }
        }

        #endregion

        #region Settings

        /// <summary>Analysis looks for browser data.</summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AnalyseBrowserData
        {
            get { return (bool)this[nameof(AnalyseBrowserData)]; }
            set { this[nameof(AnalyseBrowserData)] = value; }
        }

        /// <summary>Analysis looks for Windows and program data.</summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AnalyseTempWinData
        {
            get { return (bool)this[nameof(AnalyseTempWinData)]; }
            set { this[nameof(AnalyseTempWinData)] = value; }
        }

        /// <summary>Reports leave the user name out.</summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AnonymizeReports
        {
            get { return (bool)this[nameof(AnonymizeReports)]; }
            set { this[nameof(AnonymizeReports)] = value; }
        }

        /// <summary>The program closes after a run.</summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AutomaticClose
        {
            get { return (bool)this[nameof(AutomaticClose)]; }
            set { this[nameof(AutomaticClose)] = value; }
        }

        /// <summary>Reports are saved when a run ends.</summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AutomaticSaveReports
        {
            get { return (bool)this[nameof(AutomaticSaveReports)]; }
            set { this[nameof(AutomaticSaveReports)] = value; }
        }

        /// <summary>What to do with a target in use: AlwaysAsk, AlwaysIgnore or AlwaysUnlock.</summary>
        [UserScopedSetting, DefaultSettingValue("AlwaysAsk")]
        public string CbLockVolume
        {
            get { return (string)this[nameof(CbLockVolume)]; }
            set { this[nameof(CbLockVolume)] = value; }
        }

        /// <summary>Chrome is chosen on the browser page.</summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DelChrome
        {
            get { return (bool)this[nameof(DelChrome)]; }
            set { this[nameof(DelChrome)] = value; }
        }

        /// <summary>Folder of the disk image files used as raw disks; QUALERIO_DISK_IMAGES when empty.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string DiskImagesFolder
        {
            get { return (string)this[nameof(DiskImagesFolder)]; }
            set { this[nameof(DiskImagesFolder)] = value; }
        }

        /// <summary>Edge is chosen on the browser page.</summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DelEdge
        {
            get { return (bool)this[nameof(DelEdge)]; }
            set { this[nameof(DelEdge)] = value; }
        }

        /// <summary>Firefox is chosen on the browser page.</summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DelFirefox
        {
            get { return (bool)this[nameof(DelFirefox)]; }
            set { this[nameof(DelFirefox)] = value; }
        }

        /// <summary>Free-space wiping overwrites cluster tips.</summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EraseClusterTips
        {
            get { return (bool)this[nameof(EraseClusterTips)]; }
            set { this[nameof(EraseClusterTips)] = value; }
        }

        /// <summary>Free-space wiping overwrites the free space.</summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EraseFreeSpace
        {
            get { return (bool)this[nameof(EraseFreeSpace)]; }
            set { this[nameof(EraseFreeSpace)] = value; }
        }

        /// <summary>Free-space wiping overwrites freed file-table records.</summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EraseMFT
        {
            get { return (bool)this[nameof(EraseMFT)]; }
            set { this[nameof(EraseMFT)] = value; }
        }

        /// <summary>When the last analysis ended.</summary>
        [UserScopedSetting, DefaultSettingValue("0001-01-01T00:00:00")]
        public System.DateTime LastAnalysisDateTime
        {
            get { return (System.DateTime)this[nameof(LastAnalysisDateTime)]; }
            set { this[nameof(LastAnalysisDateTime)] = value; }
        }

        /// <summary>Free space after the last wipe or analysis, in bytes.</summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public long LastFreeSpaceAmount
        {
            get { return (long)this[nameof(LastFreeSpaceAmount)]; }
            set { this[nameof(LastFreeSpaceAmount)] = value; }
        }

        /// <summary>Last position of the main window; negative centres it.</summary>
        [UserScopedSetting, DefaultSettingValue("-1, -1")]
        public System.Drawing.Point LastPostition
        {
            get { return (System.Drawing.Point)this[nameof(LastPostition)]; }
            set { this[nameof(LastPostition)] = value; }
        }

        /// <summary>Logging is switched on.</summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool LogGui
        {
            get { return (bool)this[nameof(LogGui)]; }
            set { this[nameof(LogGui)] = value; }
        }

        /// <summary>Reports list at most 10000 objects.</summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool Max10000Files
        {
            get { return (bool)this[nameof(Max10000Files)]; }
            set { this[nameof(Max10000Files)] = value; }
        }

        /// <summary>The program minimizes to the tray.</summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MinimizedToTray
        {
            get { return (bool)this[nameof(MinimizedToTray)]; }
            set { this[nameof(MinimizedToTray)] = value; }
        }

        /// <summary>Whole drives may be chosen for erasing.</summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool PolicyAllowDriveErase
        {
            get { return (bool)this[nameof(PolicyAllowDriveErase)]; }
            set { this[nameof(PolicyAllowDriveErase)] = value; }
        }

        /// <summary>Volumes may be chosen for erasing.</summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool PolicyAllowVolumeErase
        {
            get { return (bool)this[nameof(PolicyAllowVolumeErase)]; }
            set { this[nameof(PolicyAllowVolumeErase)] = value; }
        }

        /// <summary>Folder of the reports; a default folder when empty.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ReportsFolder
        {
            get { return (string)this[nameof(ReportsFolder)]; }
            set { this[nameof(ReportsFolder)] = value; }
        }

        /// <summary>Analysis looks at free space.</summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ScanFreeSpace
        {
            get { return (bool)this[nameof(ScanFreeSpace)]; }
            set { this[nameof(ScanFreeSpace)] = value; }
        }

        /// <summary>Reports show a place and signature line.</summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowLocationAndSignatureOnReports
        {
            get { return (bool)this[nameof(ShowLocationAndSignatureOnReports)]; }
            set { this[nameof(ShowLocationAndSignatureOnReports)] = value; }
        }

        /// <summary>The drive list shows unpartitioned areas.</summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowUnpartitionedAreas
        {
            get { return (bool)this[nameof(ShowUnpartitionedAreas)]; }
            set { this[nameof(ShowUnpartitionedAreas)] = value; }
        }

        /// <summary>Name of the standard erase method.</summary>
        [UserScopedSetting, DefaultSettingValue("SevenWipePass")]
        public string StandardMethod
        {
            get { return (string)this[nameof(StandardMethod)]; }
            set { this[nameof(StandardMethod)] = value; }
        }

        /// <summary>Updates are looked for at start.</summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool StartLiveUpdateOnStart
        {
            get { return (bool)this[nameof(StartLiveUpdateOnStart)]; }
            set { this[nameof(StartLiveUpdateOnStart)] = value; }
        }

        /// <summary>File path or loopback URL of the list of versions on offer.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string UpdateLocation
        {
            get { return (string)this[nameof(UpdateLocation)]; }
            set { this[nameof(UpdateLocation)] = value; }
        }

        /// <summary>Every disk is chosen for erasing.</summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TotalErase
        {
            get { return (bool)this[nameof(TotalErase)]; }
            set { this[nameof(TotalErase)] = value; }
        }

        /// <summary>Solid state mode is used on solid state disks.</summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseSolid
        {
            get { return (bool)this[nameof(UseSolid)]; }
            set { this[nameof(UseSolid)] = value; }
        }

        #endregion
    }
}
