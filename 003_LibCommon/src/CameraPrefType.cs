namespace Lib.Common
{
    /// <summary>
    /// 镜头机位的机位类型
    /// </summary>
    public enum CameraPrefType
    {
        /// <summary>
        /// 未标记
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// 第1类型
        /// </summary>
        First = 1,

        /// <summary>
        /// 第2类型
        /// </summary>
        Second = 2
    }
}
