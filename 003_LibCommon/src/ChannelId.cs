namespace Lib.Common
{
    /// <summary>
    /// 通道编号
    /// </summary>
    public enum ChannelId
    {
        /// <summary>
        /// 播出通道1
        /// </summary>
        Player1 = 0,
        /// <summary>
        /// 播出通道2
        /// </summary>
        Player2 = 1,
        /// <summary>
        /// 播出通道3
        /// </summary>
        Player3 = 2,
        /// <summary>
        /// 播出通道4
        /// </summary>
        Player4 = 3,
        /// <summary>
        /// 播出通道5
        /// </summary>
        Player5 = 4,
        /// <summary>
        /// 播出通道6
        /// </summary>
        Player6 = 5,
        /// <summary>
        /// 记录通道1
        /// </summary>
        Recorder1 = 128,
        /// <summary>
        /// 记录通道2
        /// </summary>
        Recorder2 = 129,
        /// <summary>
        /// 记录通道3
        /// </summary>
        Recorder3 = 130,
        /// <summary>
        /// 记录通道4
        /// </summary>
        Recorder4 = 131,
        /// <summary>
        /// 记录通道5
        /// </summary>
        Recorder5 = 132,
        /// <summary>
        /// 记录通道6
        /// </summary>
        Recorder6 = 133,
    }
}
