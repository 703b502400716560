using System;

namespace TruckManagerPlugin.Common.SessionEntity
{
    /// <summary>
    /// 设置
    /// </summary>
    [Serializable]
    public class SettingNode
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public SettingNode()
        {
            // Only TransitionConfig gets a default; AutoClipNaming, ServerConnSetting and
            // ModeSetting stay null until set.
            TransitionConfig = new SyncReplayModeTransitionConfig();
        }

        /// <summary>
        /// 联机
        /// </summary>
        public bool OnLine { get; set; }

        /// <summary>
        /// 自动创建片段增加关键字
        /// </summary>
        public bool AddKwdOnClip { get; set; }

        /// <summary>
        /// 自动创建标记增加关键字
        /// </summary>
        public bool AddKwdOnMark { get; set; }

        /// <summary>
        /// 自动命名模板
        /// </summary>
        public AutoClipTemplate AutoClipNaming { get; set; }

        /// <summary>
        /// 服务器连接设置
        /// </summary>
        public ConfigFileRootServerConnSetting ServerConnSetting { get; set; }
        
        /// <summary>
        /// 模式配置信息节点
        /// </summary>
        public ConfigFileRootModeSetting ModeSetting { get; set; }

        /// <summary>
        /// 转场配置信息
        /// </summary>
        public SyncReplayModeTransitionConfig TransitionConfig { get; set; }
    }
}
