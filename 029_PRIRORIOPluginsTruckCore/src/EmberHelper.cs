using PRIRORIO.Plugins.Truck.Core.Config;

namespace PRIRORIO.Plugins.Truck.Core
{
    public class EmberHelper
    {
        public static EmberHelper instance = new EmberHelper();

        /// <summary>
        /// Default TCP port of the device's Ember+ provider.
        /// </summary>
        public const int DefaultPort = 9000;

        /// <summary>
        /// The device's Ember+ port from appSettings "EmberPlusPort"; missing or not a number gives
        /// DefaultPort.
        /// </summary>
        public int ReadPortByConfigure()
        {
            int port;
            if (int.TryParse(RegistorHelper.ReadSetting("EmberPlusPort"), out port))
            {
                return port;
            }
            return DefaultPort;
        }
    }
}
