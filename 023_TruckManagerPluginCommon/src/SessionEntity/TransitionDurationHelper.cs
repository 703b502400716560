namespace TruckManagerPlugin.Common.SessionEntity
{
    /// <summary>
    /// 过渡时隔助手类
    /// </summary>
    public class TransitionDurationHelper
    {
        /// <summary>
        /// 帧默认值
        /// </summary>
        public const int DefaultFrame = 10;

        /// <summary>
        /// 秒默认值
        /// </summary>
        public const int DefaultSecond = 0;
    }
}
