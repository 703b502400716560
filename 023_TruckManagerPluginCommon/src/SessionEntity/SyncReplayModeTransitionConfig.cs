using System;

namespace TruckManagerPlugin.Common.SessionEntity
{
    /// <summary>
    /// 同步回放模式转场配置
    /// </summary>
    [Serializable]
    public class SyncReplayModeTransitionConfig
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public SyncReplayModeTransitionConfig()
        {
            // Defaults to MIX; TransitionDuration is left null here.
            TransitionTypesConfig = TransitionTypes.MIX;
        }

        /// <summary>
        /// 转场类型配置
        /// </summary>
        public TransitionTypes TransitionTypesConfig { get; set; }

        /// <summary>
        /// 时长
        /// </summary>
        public TransitionDuration TransitionDuration { get; set; }
    }
}
