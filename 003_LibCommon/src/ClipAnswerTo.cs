namespace Lib.Common
{
    /// <summary>
    /// 同步名称
    /// </summary>
    public enum ClipAnswerTo
    {
        /// <summary>
        /// CIPR
        /// </summary>
        Cpir = 0,
        /// <summary>
        /// NCPR
        /// </summary>
        Ncpr = 1,
        /// <summary>
        /// ECPR
        /// </summary>
        Ecpr=2,
        /// <summary>
        /// NULL
        /// </summary>
        Unused=3
    }
}
