/*
 * Data carriers for inter-product rules. PluginIPRData holds read-only unique and required values,
 * a flag for access to all networks, and six GbE connection counts (hi-res, lo-res and unreserved,
 * for general and recorder use). It also holds a parameter map and a restart flag. IPRData adds
 * the device GUID, type, product type, CommonData record and plugin, and groups the counts as
 * RequiredGbeConnection objects.
 */
using System.Collections.Generic;
using Truck.Configuration.IPlugin.InterProductRules;
using Truck.Host;

namespace Truck.Model.Configuration
{
    public class IPRData : PluginIPRData
    {
        public RequiredGbeConnection RequiredGbeconnect { get; set; }
        public RequiredGbeConnection RequiredGbeconnectRecorder { get; set; }
        public string DeviceGUID { get; set; }
        public DeviceType Devicetype { get; set; }
        public string Producttype { get; set; }
        public CommonData Data { get; set; }
        public Plugin Plugin { get; set; }
    }

    public class PluginIPRData
    {
        public IReadOnlyCollection<string> UniqueValues { get; set; }
        public IReadOnlyDictionary<string, string> UniqueValuesPairs { get; set; }
        public IReadOnlyCollection<RequiredValue> RequiredValues { get; set; }
        public bool MustAccessAllNetworks { get; set; }
        public int RequiredGbeconnectHiResNum { get; set; }
        public int RequiredGbeconnectLoResNum { get; set; }
        public int RequiredGbeconnectUnreservedNum { get; set; }
        public int RequiredGbeconnectRecorderHiResNum { get; set; }
        public int RequiredGbeconnectRecorderLoResNum { get; set; }
        public int RequiredGbeconnectRecorderUnreservedNum { get; set; }
        public Dictionary<string, object> GetParameterValue { get; set; }
        public bool IsRestart { get; set; }
    }
}
