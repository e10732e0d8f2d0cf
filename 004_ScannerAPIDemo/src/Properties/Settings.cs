/*
 * Keeps the demo window's serial number, project, paths, scan angles, SA names, filter and scan
 * options per user through ApplicationSettingsBase, each property reading and writing the base
 * indexer under its own name. Default hands out one shared instance. Stored values outlive the
 * process only after Save is called on it. Angle values are strings, so callers parse them; the
 * enum and bool defaults are turned from text into their types by the settings system.
 */
namespace ScannerAPIDemo.Properties
{
    /// <summary>
    /// The window's stored values (user scope). The defaults are those the window falls back to:
    /// the angles of StartScan_Click, the SA names of GetPathCollectionAndCloud.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Built once when the class is first used; Synchronized makes reads and writes of its
        /// values lock, so threads can share Default.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Returns the same instance on every call, so a Save on it persists changes made through
        /// any caller.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Each key string must equal a declared property name; the base indexer throws for a name
        /// it does not know.
        /// </summary>
        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("")]
        public string SerialNumber
        {
            get { return (string)this["SerialNumber"]; }
            set { this["SerialNumber"] = value; }
        }

        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("")]
        public string ProjectName
        {
            get { return (string)this["ProjectName"]; }
            set { this["ProjectName"] = value; }
        }

        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("")]
        public string BasePath
        {
            get { return (string)this["BasePath"]; }
            set { this["BasePath"] = value; }
        }

        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("")]
        public string ExportPath
        {
            get { return (string)this["ExportPath"]; }
            set { this["ExportPath"] = value; }
        }

        /// <summary>
        /// Angles stay text: nothing here checks that a stored value is a number, so the code that
        /// reads it must handle a failed parse.
        /// </summary>
        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("150")]
        public string hCenter
        {
            get { return (string)this["hCenter"]; }
            set { this["hCenter"] = value; }
        }

        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("45")]
        public string hDelta
        {
            get { return (string)this["hDelta"]; }
            set { this["hDelta"] = value; }
        }

        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("0")]
        public string vCenter
        {
            get { return (string)this["vCenter"]; }
            set { this["vCenter"] = value; }
        }

        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("45")]
        public string vDelta
        {
            get { return (string)this["vDelta"]; }
            set { this["vDelta"] = value; }
        }

        /// <summary>
        /// Default collection and cloud names are returned until a user value is stored for these
        /// keys.
        /// </summary>
        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("A")]
        public string collection
        {
            get { return (string)this["collection"]; }
            set { this["collection"] = value; }
        }

        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("P20 Cloud")]
        public string cloudName
        {
            get { return (string)this["cloudName"]; }
            set { this["cloudName"] = value; }
        }

        /// <summary>
        /// The default text must name a member of AreaFilterValue, since the settings system
        /// converts it to the enum when no value is stored.
        /// </summary>
        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("NoFilter")]
        public Leica.Scanning.ScannerAPI.Data.AreaFilterValue AreaFilter
        {
            get { return (Leica.Scanning.ScannerAPI.Data.AreaFilterValue)this["AreaFilter"]; }
            set { this["AreaFilter"] = value; }
        }

        /// <summary>
        /// Default is the member named Normal, as for ScanQuality below.
        /// </summary>
        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("Normal")]
        public Leica.Scanning.ScannerAPI.Data.ScanResolution ScanResolution
        {
            get { return (Leica.Scanning.ScannerAPI.Data.ScanResolution)this["ScanResolution"]; }
            set { this["ScanResolution"] = value; }
        }

        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("Normal")]
        public Leica.Scanning.ScannerAPI.Data.ScanQuality ScanQuality
        {
            get { return (Leica.Scanning.ScannerAPI.Data.ScanQuality)this["ScanQuality"]; }
            set { this["ScanQuality"] = value; }
        }

        /// <summary>
        /// The three pixel-removal flags all default to False; the text is converted to bool, and
        /// each getter unboxes the stored value straight to bool.
        /// </summary>
        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("False")]
        public bool RemoveIntensityOverloadedPixels
        {
            get { return (bool)this["RemoveIntensityOverloadedPixels"]; }
            set { this["RemoveIntensityOverloadedPixels"] = value; }
        }

        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("False")]
        public bool RemoveMixedPixels
        {
            get { return (bool)this["RemoveMixedPixels"]; }
            set { this["RemoveMixedPixels"] = value; }
        }

        [System.Configuration.UserScopedSetting, System.Configuration.DefaultSettingValue("False")]
        public bool RemoveLowQualityPixels
        {
            get { return (bool)this["RemoveLowQualityPixels"]; }
            set { this["RemoveLowQualityPixels"] = value; }
        }
    }
}
