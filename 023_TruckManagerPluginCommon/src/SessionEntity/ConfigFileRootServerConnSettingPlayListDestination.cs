using System;

namespace TruckManagerPlugin.Common.SessionEntity
{
    /// <summary>
    /// 连续技目的地
    /// </summary>
    [Serializable]
    public class ConfigFileRootServerConnSettingPlayListDestination
    {
        /// <summary>
        /// 页
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// 组
        /// </summary>
        public int Bank { get; set; }
    }
}
