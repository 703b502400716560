/*
 * Serializable per-type data holders. XTData carries a codec and recorder, player and remote
 * counts. ComputerData has no members. TabletData starts with both flags false. Lsm holds a
 * connection flag and a table name.
 */
using System;

namespace Truck.Model.Configuration
{
    [Serializable]
    public class XTData
    {
        public string Codec { get; set; }
        public int RecorderCount { get; set; }
        public int PlayerCount { get; set; }
        public int RemoteCount { get; set; }
        public string Isslsmrec { get; set; }

    }

    [Serializable]
    public class ComputerData
    {

    }

    [Serializable]
    public class TabletData
    {
        public TabletData()
        {
            IsFX = false;
            IsConnect = false;
        }
        public bool IsFX { get; set; }
        public bool IsConnect { get; set; }

    }
    [Serializable]
    public class Lsm
    {
        public bool IsConnected { get; set; }
        public string TableName { get; set; }

    }

}
