/*
 * Plain message carrier that pairs a message type and text with a configuration part, a device
 * record and requested hi-res, lo-res and unreserved connection settings.
 */
namespace Truck.Model.Configuration
{
    public class CommonMessageModel
    {
        public int MessageType { get; set; }
        public string Message { get; set; }
        public string ConfigurationPart { get; set; }
        public CommonData Data { get; set; }
        public bool SetHiRes { get; set; }
        public bool SetLoRes { get; set; }
        public int DesiredHiResConnections { get; set; }
        public int DesiredLoResConnections { get; set; }
        public int DesiredUnreservedConnections { get; set; }
    }
}
