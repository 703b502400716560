/*
 * Holds slash-separated parameter paths grouped under channel, network, video and status branches,
 * so callers name each plugin setting through one shared constant instead of a repeated literal.
 * Because these are const, their values are compiled into each calling assembly, so changing one
 * requires rebuilding those callers.
 */
namespace Truck.Model.Configuration
{

  using System;

  [Serializable]
  public static class MulticamPluginParameter
  {
    public const string NumbersOfInputs = "/channels/inputs/count";
    public const string NumbersOfOutputs = "/channels/outputs/count";
    public const string TypeOfSLSMRec = "/channels/inputs/slsmrec";

    public const string SDTINetName = "/network/sdti/name";
    public const string SDTINetNumber = "/network/sdti/number";
    public const string IntraVideoCodec = "/video/codecs/intra/codec";
    public const string NumberOfRemotesDefinedOnRs422 = "/channels/rs422/remotecount";
    public const string ProxyVideoCodecUsage = "/video/codecs/proxy/enabled";


    /// <summary>
    /// These three counts share the /network/gbe/connections branch with the prioritization mode
    /// key below.
    /// </summary>
    public const string NumberOfReservedHiResConnections = "/network/gbe/connections/hires/count";
    public const string NumberOfReservedLoResConnections = "/network/gbe/connections/lores/count";
    public const string NumberOfAvailableUnreservedConnections = "/network/gbe/connections/unreserved/count";
    /// <summary>
    /// Interfaces 1 and 2 use parallel keys that differ only in the index segment.
    /// </summary>
    public const string GBE1IP = "/network/gbe/1/ipaddress";
    public const string GBE1SubnetMask = "/network/gbe/1/subnetmask";
    public const string GBE2IP = "/network/gbe/2/ipaddress";
    public const string GBE2SubnetMask = "/network/gbe/2/subnetmask";
    public const string GBEPrioritizationMode = "/network/gbe/connections/prioritizationmode";

    /// <summary>
    /// This is the only key under the /status branch.
    /// </summary>
    public const string ClearDisksStatus = "/status/disks/video/clearrequest";
  }
}
