namespace Lib.Common
{
    /// <summary>
    /// 视频标准
    /// </summary>
    public enum VideoStandard
    {
        PAL,
        NTSC,
        NTSCJ,
    }
}
