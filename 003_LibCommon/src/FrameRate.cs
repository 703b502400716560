using System;

namespace Lib.Common
{
    /// <summary>
    /// 帧类型
    /// </summary>
    [Flags]
    public enum FrameRate
    {
        /// <summary>
        /// PAL(25P)
        /// </summary>
        PAL = 0x1,

        /// <summary>
        /// NTSC
        /// </summary>
        NTSC = 0x2,

        /// <summary>
        /// NTSCDrop
        /// </summary>
        NTSCDrop = 0x4,
    }
}
