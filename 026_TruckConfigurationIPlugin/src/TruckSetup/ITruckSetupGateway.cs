using System;

namespace Truck.Configuration.TruckSetup
{
    /// <summary>
    /// Host callbacks a plugin may use. The host passes its gateway to the plugin by reference, so
    /// the calls run in the host.
    /// </summary>
    public interface ITruckSetupGateway
    {
        /// <summary>
        /// Version of the plugin API (Truck.Configuration.IPlugin) the host was built with.
        /// </summary>
        Version TruckManagerPluginApiVersion { get; }

        /// <summary>
        /// Names the plugin the gateway was made for (host name and product).
        /// </summary>
        string PluginName { get; }

        /// <summary>
        /// The whole truck setup as written by TruckSetup.Serialize; read it with
        /// TruckSetup.Deserialize.
        /// </summary>
        string GetSetup();

        /// <summary>
        /// A parameter value of another product, found by the product's guid.
        /// </summary>
        string GetProductParameterValue(string productGuid, string parameterId);
    }
}
