namespace Truck.Unity.Configuration.Lib
{
    /// <summary>
    /// State of one plugin download, kept per plugin name by FtpClientHelper.
    /// </summary>
    public enum FileDownloadStatus
    {
        InProgress,
        Failed,
        Succeed
    }
}
