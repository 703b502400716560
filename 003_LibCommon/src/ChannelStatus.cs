namespace Lib.Common
{
    /// <summary>
    /// 通道的状态
    /// </summary>
    public enum ChannelStatus
    {
        /// <summary>
        /// 空闲
        /// </summary>
        Idle = 0,

        /// <summary>
        /// 正在录制
        /// </summary>
        Recording = 1,

        /// <summary>
        /// 正在直播
        /// </summary>
        Live = 2,

        /// <summary>
        /// 正在播放列表
        /// </summary>
        Playlist=3,

        /// <summary>
        /// 正在播放素材
        /// </summary>
        PlayClip=4,
    }
}
