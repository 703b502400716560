namespace Lib.Common
{
    /// <summary>
    /// 素材训练状态
    /// </summary>
    public enum ClipTrainStatus
    {
        /// <summary>
        /// 未被训练
        /// </summary>
        NotTrain=0,

        /// <summary>
        /// 停止的训练
        /// </summary>
        InactiveTrain=1,

        /// <summary>
        /// 激活的训练
        /// </summary>
        ActiveTrain=3,
    }
}
