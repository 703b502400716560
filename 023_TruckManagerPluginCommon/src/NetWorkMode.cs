using System;

namespace TruckManagerPlugin.Common
{
    /// <summary>
    /// Working mode of the plug-in's device.
    /// </summary>
    public enum NetWorkMode
    {
        OnLine,
        OffLine,
        SelectSource
    }

    /// <summary>
    /// Kind of a destination node: a page, a bank in a page, or a playlist page.
    /// </summary>
    public enum DestinationNodeType
    {
        Page,
        Bank,
        PlayList
    }

    /// <summary>
    /// How a destination source is shown: as a tree, a list or both.
    /// </summary>
    [Flags]
    public enum DestinationTypes
    {
        TreeType = 1,
        ListType = 2
    }
}
