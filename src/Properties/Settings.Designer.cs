namespace TelleRen.Properties
{
    /// <summary>
    /// The user's settings, kept per user and version; App upgrades them once after an update.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool isRestarting
        {
            get { return (bool)this["isRestarting"]; }
            set { this["isRestarting"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            get { return (bool)this["UpgradeRequired"]; }
            set { this["UpgradeRequired"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool window_blur
        {
            get { return (bool)this["window_blur"]; }
            set { this["window_blur"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool DarkTheme
        {
            get { return (bool)this["DarkTheme"]; }
            set { this["DarkTheme"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool runOnStartup
        {
            get { return (bool)this["runOnStartup"]; }
            set { this["runOnStartup"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool RealTimePing
        {
            get { return (bool)this["RealTimePing"]; }
            set { this["RealTimePing"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool UpdateNotify
        {
            get { return (bool)this["UpdateNotify"]; }
            set { this["UpdateNotify"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("90")]
        public int window_transparency
        {
            get { return (int)this["window_transparency"]; }
            set { this["window_transparency"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("0")]
        public double Window_Left
        {
            get { return (double)this["Window_Left"]; }
            set { this["Window_Left"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("0")]
        public double Window_Top
        {
            get { return (double)this["Window_Top"]; }
            set { this["Window_Top"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("520")]
        public double Window_Height
        {
            get { return (double)this["Window_Height"]; }
            set { this["Window_Height"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Pos_TopLeft")]
        public string Window_Position
        {
            get { return (string)this["Window_Position"]; }
            set { this["Window_Position"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("0, 100, 250")]
        public global::System.Drawing.Color Accent_Color
        {
            get { return (global::System.Drawing.Color)this["Accent_Color"]; }
            set { this["Accent_Color"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Panel 1")]
        public string PanelName_1
        {
            get { return (string)this["PanelName_1"]; }
            set { this["PanelName_1"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool Panel_1_Active
        {
            get { return (bool)this["Panel_1_Active"]; }
            set { this["Panel_1_Active"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("1000")]
        public int Panel_1_PingRate
        {
            get { return (int)this["Panel_1_PingRate"]; }
            set { this["Panel_1_PingRate"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool Panel_1_Notify
        {
            get { return (bool)this["Panel_1_Notify"]; }
            set { this["Panel_1_Notify"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("1000")]
        public int Panel_1_TimeoutThreshold
        {
            get { return (int)this["Panel_1_TimeoutThreshold"]; }
            set { this["Panel_1_TimeoutThreshold"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("8.8.8.8")]
        public string Panel_1_IP
        {
            get { return (string)this["Panel_1_IP"]; }
            set { this["Panel_1_IP"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Google Primary DNS")]
        public string Panel_1_DESCRIPTION
        {
            get { return (string)this["Panel_1_DESCRIPTION"]; }
            set { this["Panel_1_DESCRIPTION"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Panel 2")]
        public string PanelName_2
        {
            get { return (string)this["PanelName_2"]; }
            set { this["PanelName_2"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool Panel_2_Active
        {
            get { return (bool)this["Panel_2_Active"]; }
            set { this["Panel_2_Active"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("1000")]
        public int Panel_2_PingRate
        {
            get { return (int)this["Panel_2_PingRate"]; }
            set { this["Panel_2_PingRate"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool Panel_2_Notify
        {
            get { return (bool)this["Panel_2_Notify"]; }
            set { this["Panel_2_Notify"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("1000")]
        public int Panel_2_TimeoutThreshold
        {
            get { return (int)this["Panel_2_TimeoutThreshold"]; }
            set { this["Panel_2_TimeoutThreshold"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("1.1.1.1")]
        public string Panel_2_IP
        {
            get { return (string)this["Panel_2_IP"]; }
            set { this["Panel_2_IP"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Cloudflare")]
        public string Panel_2_DESCRIPTION
        {
            get { return (string)this["Panel_2_DESCRIPTION"]; }
            set { this["Panel_2_DESCRIPTION"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Panel 3")]
        public string PanelName_3
        {
            get { return (string)this["PanelName_3"]; }
            set { this["PanelName_3"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool Panel_3_Active
        {
            get { return (bool)this["Panel_3_Active"]; }
            set { this["Panel_3_Active"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("1000")]
        public int Panel_3_PingRate
        {
            get { return (int)this["Panel_3_PingRate"]; }
            set { this["Panel_3_PingRate"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool Panel_3_Notify
        {
            get { return (bool)this["Panel_3_Notify"]; }
            set { this["Panel_3_Notify"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("1000")]
        public int Panel_3_TimeoutThreshold
        {
            get { return (int)this["Panel_3_TimeoutThreshold"]; }
            set { this["Panel_3_TimeoutThreshold"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("9.9.9.9")]
        public string Panel_3_IP
        {
            get { return (string)this["Panel_3_IP"]; }
            set { this["Panel_3_IP"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Quad9")]
        public string Panel_3_DESCRIPTION
        {
            get { return (string)this["Panel_3_DESCRIPTION"]; }
            set { this["Panel_3_DESCRIPTION"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Panel 4")]
        public string PanelName_4
        {
            get { return (string)this["PanelName_4"]; }
            set { this["PanelName_4"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool Panel_4_Active
        {
            get { return (bool)this["Panel_4_Active"]; }
            set { this["Panel_4_Active"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("1000")]
        public int Panel_4_PingRate
        {
            get { return (int)this["Panel_4_PingRate"]; }
            set { this["Panel_4_PingRate"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool Panel_4_Notify
        {
            get { return (bool)this["Panel_4_Notify"]; }
            set { this["Panel_4_Notify"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("1000")]
        public int Panel_4_TimeoutThreshold
        {
            get { return (int)this["Panel_4_TimeoutThreshold"]; }
            set { this["Panel_4_TimeoutThreshold"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("208.67.222.222")]
        public string Panel_4_IP
        {
            get { return (string)this["Panel_4_IP"]; }
            set { this["Panel_4_IP"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("OpenDNS")]
        public string Panel_4_DESCRIPTION
        {
            get { return (string)this["Panel_4_DESCRIPTION"]; }
            set { this["Panel_4_DESCRIPTION"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string UserAddressBook
        {
            get { return (string)this["UserAddressBook"]; }
            set { this["UserAddressBook"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("https://updates.example/")]
        public string URL_UpdateFile
        {
            get { return (string)this["URL_UpdateFile"]; }
            set { this["URL_UpdateFile"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("https://updates.example/")]
        public string URL_Website
        {
            get { return (string)this["URL_Website"]; }
            set { this["URL_Website"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("https://updates.example/")]
        public string URL_Telegram
        {
            get { return (string)this["URL_Telegram"]; }
            set { this["URL_Telegram"] = value; }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("https://updates.example/")]
        public string URL_Feedback
        {
            get { return (string)this["URL_Feedback"]; }
            set { this["URL_Feedback"] = value; }
        }
    }
}
