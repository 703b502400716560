namespace Lib.Common
{
    /// <summary>
    /// 镜头的指定类型
    /// </summary>
    public enum CameraType
    {
        /// <summary>
        /// A
        /// </summary>
        A = 65,
        /// <summary>
        /// B
        /// </summary>
        B = 66,
        /// <summary>
        /// C
        /// </summary>
        C = 67,
        /// <summary>
        /// D
        /// </summary>
        D = 68,
        /// <summary>
        /// E
        /// </summary>
        E = 69,
        /// <summary>
        /// F
        /// </summary>
        F = 70,
    }
}
