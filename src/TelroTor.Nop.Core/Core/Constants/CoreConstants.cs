using System;

namespace TelroTor.Nop.Core.Constants
{
    /// <summary>
    /// Names and setting keys shared by the core plugin. Stored settings are found by these keys,
    /// so changing a key loses its saved value. UpdateCheckUrl and UpdateLastSavedJsonKey are
    /// format strings for string.Format. DefaultUpdateCycle is in seconds: 86400 = 24 × 3600, one
    /// day.
    /// </summary>
    public class CoreConstants
    {
        /// <summary>
        /// The public key context name
        /// </summary>
        public const string PublicKeyContextName = "TelroTor.Nop";

        /// <summary>
        /// The current version of the common plugin
        /// </summary>
        public const string Version = "2020.1";

        /// <summary>
        /// Holds the same text as PublicKeyContextName and SystemNamePrefix, but each constant
        /// serves its own role.
        /// </summary>
        public const string LicenseIdentifier = "TelroTor.Nop";

        /// <summary>
        /// The feed for obtaining all the app data
        /// </summary>
        public const string FeedUrl = "https://www.vendor.example/app-feed";

        /// <summary>
        /// URL to check for updates
        /// </summary>
        public const string UpdateCheckUrl = "https://www.vendor.example/updates?sku={0}&domain={1}&version={2}";

        /// <summary>
        /// Key for the setting that contains whether update check is enabled or not
        /// </summary>
        public const string UpdateCheckEnabledKey = "TelroTor.Updates.Check.Enabled";

        /// <summary>
        /// Key for the setting that contains the frequency for check in seconds
        /// </summary>
        public const string UpdateCheckCycleKey = "TelroTor.Updates.Check.Interval";

        /// <summary>
        /// Key for the setting that contains the time of the last check
        /// </summary>
        public const string UpdateLastCheckedKey = "TelroTor.Updates.Check.LastChecked";

        /// <summary>
        /// The default cycle for checking updates
        /// </summary>
        public const int DefaultUpdateCycle = 86400;

        /// <summary>
        /// Key for setting that contains the last saved json
        /// </summary>
        public const string UpdateLastSavedJsonKey = "TelroTor.Update.Check.{0}.Data";

        /// <summary>
        /// The prefix for the Nop plugins
        /// </summary>
        public const string SystemNamePrefix = "TelroTor.Nop";
        /// <summary>
        /// The key that stores all the installed modules
        /// </summary>
        public const string InstalledModuleSettingKey = "RoastedSwissKnifeInstalledModules";

        /// <summary>
        /// The all installed modules
        /// </summary>
        public const string InstalledModulesFile = "~/App_Data/SwissKnife";

        /// <summary>
        /// Gets the name of the localized file
        /// </summary>
        /// <param name="pluginDirectoryName">Name of the plugin directory.</param>
        /// <returns></returns>
        public static string GetLocalizationFile(string pluginDirectoryName)
        {
            // For example, "Foo" gives "~/Plugins/Foo/Install/resources.en.xml".
            return "~/Plugins/" + pluginDirectoryName + "/Install/resources.en.xml";
        }
    }
}
