using System;
using System.Configuration;

namespace PRIRORIO.Plugins.Truck.Core.Config
{
    /// <summary>
    /// Settings of the plug-in, read from the appSettings of PRIRORIO.Plugins.Truck.Core.dll.config
    /// beside this assembly; a missing file or key gives the default.
    /// </summary>
    public static class RegistorHelper
    {
        /// <summary>
        /// The product type the plug-in registers with the host (appSettings "ProductType").
        /// </summary>
        public static string ProductType
        {
            get { return ReadSetting("ProductType") ?? "MultiReview"; }
        }

        internal static string ReadSetting(string key)
        {
            try
            {
                var config = ConfigurationManager.OpenExeConfiguration(typeof(RegistorHelper).Assembly.Location);
                var setting = config.AppSettings.Settings[key];
                return setting == null ? null : setting.Value;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
