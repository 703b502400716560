using System;

namespace TruckManagerPlugin.Common.SessionEntity
{
    /// <summary>
    /// MTTools.ini文件根节点
    /// </summary>
    [Serializable]
    public class SessionRoot
    {
        /// <summary>
        /// 设置
        /// </summary>
        public SettingNode Setting { get; set; }
    }
}
