using System.Configuration;

namespace Mivivel.Windows.Client.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that Default can be read and written from more than
        /// one thread.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The saved connections, name=host:port separated by commas.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Lokal=127.0.0.1:10001")]
        public string IpAddressList
        {
            // An entry needs exactly one '=', or ConnectView skips it. The first kept entry is the
            // one preselected there.
            get { return (string)this["IpAddressList"]; }
            set { this["IpAddressList"] = value; }
        }

        /// <summary>
        /// A service password that logs in with every tab, set in the client's .exe.config; empty: none.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string MasterPassword
        {
            // This setting is application-scoped, so it has no setter and cannot be saved from the
            // client at run time.
            get { return (string)this["MasterPassword"]; }
        }

        /// <summary>
        /// A SysAdmin password beside the controller's own, set in the client's .exe.config; empty: none.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string SysAdminPassword
        {
            get { return (string)this["SysAdminPassword"]; }
        }
    }
}
