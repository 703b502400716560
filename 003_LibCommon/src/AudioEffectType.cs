namespace Lib.Common
{
    /// <summary>特技类型</summary>
    public enum AudioEffectType
    {
        /// <summary>无</summary>
        None = 0,

        /// <summary>微混</summary>
        MicroMix = 1,

        /// <summary>硬切</summary>
        HardCut = 2,

        /// <summary>渐变</summary>
        Mix = 3,

        /// <summary>音量推子</summary>
        Cut = 4,

        /// <summary>静音加入后</summary>
        MixAferBorneOut = 5,

        /// <summary>渐变静音</summary>
        FadeToMute = 6,

        /// <summary>静音加渐变</summary>
        FadeFromMute = 7,

        /// <summary>渐变静音加渐变</summary>
        FadeToFromMute = 8,
    }
}
