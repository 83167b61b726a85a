/*
 * Per-user settings through ApplicationSettingsBase, with one synchronized default instance. It
 * holds two values, a USB lock switch that defaults to false and a provider name string, each read
 * and written by key. Changes persist only after Save is called.
 */
using System.Configuration;

namespace ClientTool.Properties
{
    /// <summary>
    /// 用户设置，按用户保存（App.config 的 userSettings）
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool EnableUsbLock
        {
            get { return (bool)this["EnableUsbLock"]; }
            set { this["EnableUsbLock"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("中国移动")]
        public string Isp
        {
            get { return (string)this["Isp"]; }
            set { this["Isp"] = value; }
        }
    }
}
