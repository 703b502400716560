using System;

namespace TruckManagerPlugin.Common.SessionEntity
{
    /// <summary>
    /// 配置文件服务器链接节点
    /// </summary>
    [Serializable]
    public class ConfigFileRootServerConnSetting
    {
        /// <summary>
        /// 附加的远程
        /// </summary>
        public ConfigFileRootServerConnSettingAttachedServer AttachedServer { get; set; }

        /// <summary>
        /// 片断目的地
        /// </summary>
        public ConfigFileRootServerConnSettingClipDestination ClipDestination { get; set; }

        /// <summary>
        /// 连续技目的地
        /// </summary>
        public ConfigFileRootServerConnSettingPlayListDestination PlayListDestination { get; set; }
    }
}
