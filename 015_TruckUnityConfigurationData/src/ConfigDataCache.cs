/*
 * Reads the application's appSettings once, in the static constructor, into static properties that
 * the rest of the program reads: discovery timeout, keepalive settings, busy timeout, help file,
 * host-name options and error-window options. Keys are read in a fixed order inside one try block.
 * Any exception is logged and swallowed, so the type always finishes initializing.
 */
using System;
using System.Configuration;

namespace Truck.Unity.Configuration.Data
{
    /// <summary>
    /// Config Xml
    /// </summary>
    public static class ConfigDataCache
    {
        static ConfigDataCache()
        {
            // A missing or malformed key stops the sequence at that point. That property and every
            // later one keep their type defaults (0, false or null), while earlier ones stay set.
            try
            {
                string setvalue = ConfigurationManager.AppSettings["DiscoveryDevicesTimeout"];
                // Only this key has a fallback: an absent or empty value gives 1000, while
                // non-numeric text still throws.
                DiscoveryDevicesTimeout = string.IsNullOrEmpty(setvalue) ? 1000 : int.Parse(setvalue);

                EnableKeepalive = bool.Parse(ConfigurationManager.AppSettings["EnableKeepalive"]);

                KeepaliveCommandSendCount = int.Parse(ConfigurationManager.AppSettings["KeepaliveCommandSendCount"]);

                KeepaliveFrequency = int.Parse(ConfigurationManager.AppSettings["KeepaliveFrequency"]);

                KeepaliveTimeout = int.Parse(ConfigurationManager.AppSettings["KeepaliveTimeout"]);

                BusyTimeOut = int.Parse(ConfigurationManager.AppSettings["BusyTimeOut"]);

                UserHelp = ConfigurationManager.AppSettings["UserHelp"];

                DiscoveryCompatibleVersion = ConfigurationManager.AppSettings["DiscoveryCompatibleVersion"];

                // These four flags are true only for the text "true" in any letter case, and false
                // for any other text. An absent key makes Equals throw on null.
                IsHostNameReadOnly = ConfigurationManager.AppSettings["IsHostNameReadOnly"].Equals("true", StringComparison.CurrentCultureIgnoreCase);

                CanConfigHostName = ConfigurationManager.AppSettings["CanConfigHostName"].Equals("true", StringComparison.CurrentCultureIgnoreCase);

                IsShowDetailInErrorMsgWindow = ConfigurationManager.AppSettings["ErrorMsgWindowShowDetail"].Equals("true", StringComparison.CurrentCultureIgnoreCase);   

                EnableApplyButton = ConfigurationManager.AppSettings["EnableApplybutton"].Equals("true", StringComparison.CurrentCultureIgnoreCase);

            }
            catch (Exception e)
            {
                // The exception is not rethrown, so callers see default values rather than a
                // type-initialization failure.
                Logger.Error("TruckManager.log", "ConfigDataCache caught an exception:", e); 
            }

        }


        /// <summary>
        /// Assigned last, so it stays false if any earlier key fails to load.
        /// </summary>
        public static bool EnableApplyButton { get; set; }

        /// <summary>
        /// The Compatible Version of TM.
        /// </summary>
        public static string DiscoveryCompatibleVersion { get; set; }


        /// <summary>
        /// Discovery devices
        /// </summary>
        public static int DiscoveryDevicesTimeout { get; private set; }

        /// <summary>
        /// Heartbeat
        /// </summary>
        public static int KeepaliveTimeout { get; private set; }

        /// <summary>
        /// Heartbeat Frequency
        /// </summary>
        public static int KeepaliveFrequency { get; private set; }

        public static int KeepaliveCommandSendCount { get; private set; }

        /// <summary>
        /// Request busy state timeout. 
        /// </summary>
        public static int BusyTimeOut { get; set; }


        /// <summary>
        /// Enable Keepalive
        /// </summary>
        public static bool EnableKeepalive { get; private set; }


        /// <summary>
        /// Get the User help file from config value.
        /// </summary>
        public static string UserHelp { get; private set; }


        public static bool IsHostNameReadOnly { get; private set; }


        public static bool CanConfigHostName { get; private set; }

        /// <summary>
        /// Flag of whether show/hide the inner 
        /// </summary>
        public static bool IsShowDetailInErrorMsgWindow { get; private set; }

    }
}
