using System.Configuration;

namespace IXVEVO.Fms.CommunicationLibrary
{
    /// <summary>
    /// The library's user settings: the userSettings section IXVEVO.Fms.CommunicationLibrary.Settings
    /// of the configuration file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance, wrapped by Synchronized so it can be read and written from several
        /// threads.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// User-scoped, so a set value lives in memory until Save is called. Defaults: 1000 ms
        /// timeout, 2 retries, 1000 ms ping timeout.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public int DefaultTimeoutMilliseconds
        {
            get { return (int)this["DefaultTimeoutMilliseconds"]; }
            set { this["DefaultTimeoutMilliseconds"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public int DefaultNumberRetries
        {
            get { return (int)this["DefaultNumberRetries"]; }
            set { this["DefaultNumberRetries"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public int DefaultPingTimeoutMilliseconds
        {
            get { return (int)this["DefaultPingTimeoutMilliseconds"]; }
            set { this["DefaultPingTimeoutMilliseconds"] = value; }
        }
    }
}
