using System;

namespace TruckManagerPlugin.Common.SessionEntity
{
    /// <summary>
    /// 模式配置信息节点
    /// </summary>
    [Serializable]
    public class ConfigFileRootModeSetting
    {
        /// <summary>
        /// 同步回放模式信息
        /// </summary>
        public ConfigFileRootModeSettingSyncReplay SyncReplay { get; set; }
    }
}
