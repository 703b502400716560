namespace Lib.Common
{
    /// <summary>
    /// 音频模式
    /// </summary>
    public enum AudioMode
    {
        /// <summary>
        /// MONO:单声道
        /// </summary>
        Mono = 1,
        /// <summary>
        /// ONE_TWO:双通道立体声
        /// </summary>
        Stereo = 2,
        /// <summary>
        /// TWO_TWO:双对双
        /// </summary>
        DualStereo = 4,
        /// <summary>
        /// EIGHT_MONO:8通道
        /// </summary>
        EightMono = 8,
        /// <summary>
        /// SIXTEEN_MONO:16通道
        /// </summary>
        SixteenMono = 16
    }
}
