using System;

namespace TruckManagerPlugin.Common.SessionEntity
{
    /// <summary>
    /// 同步回放模式信息
    /// </summary>
    [Serializable]
    public class ConfigFileRootModeSettingSyncReplay
    {
        /// <summary>
        /// 转场类型
        /// </summary>
        public string Transitions { get; set; }

        /// <summary>
        /// 时长
        /// </summary>
        public string Duration { set; get; }

        /// <summary>
        /// 是否有效
        /// </summary>
        public bool Valid { set; get; }

        /// <summary>
        /// 直接播出
        /// </summary>
        public bool AutomaticToPGM { set; get; }
    }
}
