using System.Configuration;

namespace EvreVik.Properties
{
    /// <summary>
    /// The program's per-user settings: the database connection BuscaConfigSQLite copies from the
    /// preferred SQLite connection, and the last user name the login offers. Saved per user by
    /// the framework's settings store.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DatabaseName
        {
            get { return (string)this["DatabaseName"]; }
            set { this["DatabaseName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("localhost")]
        public string IpServer
        {
            get { return (string)this["IpServer"]; }
            set { this["IpServer"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("5432")]
        public string Porta
        {
            get { return (string)this["Porta"]; }
            set { this["Porta"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string User_Id
        {
            get { return (string)this["User_Id"]; }
            set { this["User_Id"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string senha
        {
            get { return (string)this["senha"]; }
            set { this["senha"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ultimo_usuario
        {
            get { return (string)this["ultimo_usuario"]; }
            set { this["ultimo_usuario"] = value; }
        }
    }
}
