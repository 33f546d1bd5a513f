using System.Configuration;

namespace LorneDex.WS800.GUI.Properties
{
    /// <summary>
    /// The user's settings, kept between runs (user.config); read and written by key through
    /// Help.LoadSetting and Help.UpdateSetting.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// True until the first start has installed the USB drivers.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool firstTime
        {
            get { return (bool)this["firstTime"]; }
            set { this["firstTime"] = value; }
        }

        /// <summary>
        /// Culture name of the user interface.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("en-US")]
        public string lang
        {
            get { return (string)this["lang"]; }
            set { this["lang"] = value; }
        }

        /// <summary>
        /// Pause (ms) of the RF card firmware update.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int rfTime
        {
            get { return (int)this["rfTime"]; }
            set { this["rfTime"] = value; }
        }

        /// <summary>
        /// Timing of the decoder firmware update, as the update reported it last.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public int deTime
        {
            get { return (int)this["deTime"]; }
            set { this["deTime"] = value; }
        }

        /// <summary>
        /// False after an RF card firmware update failed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool fwOK
        {
            get { return (bool)this["fwOK"]; }
            set { this["fwOK"] = value; }
        }
    }
}
