namespace TruckManagerPlugin.Common.Model
{
    /// <summary>
    /// xt服务器信息
    /// </summary>
    public class XtServer
    {
        /// <summary>
        /// ip
        /// </summary>
        public string Ip
        {
            get; set;
        }

        /// <summary>
        /// 网络名
        /// </summary>
        public string NetName
        {
            get; set;
        }

        /// <summary>
        /// 远程编号
        /// </summary>
        public int NumberOfRemote
        {
            // Set by code that is not shown in this file.
            get; set;
        }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType
        {
            get; set;
        }
    }
}
