namespace Lib.Common
{
    /// <summary>
    /// 通道类型
    /// </summary>
    public enum ChannelType
    {
        /// <summary>
        /// 播出通道
        /// </summary>
        Play = 0,
        /// <summary>
        /// 记录通道
        /// </summary>
        Record = 1,
    }
}
