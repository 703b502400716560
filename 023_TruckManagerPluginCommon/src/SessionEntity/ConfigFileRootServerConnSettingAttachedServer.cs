using System;

namespace TruckManagerPlugin.Common.SessionEntity
{
    /// <summary>
    /// 附加的远程
    /// </summary>
    [Serializable]
    public class ConfigFileRootServerConnSettingAttachedServer
    {
        /// <summary>
        /// 服务器编号
        /// </summary>
        public int ServerID { get; set; }

        /// <summary>
        /// 服务器名
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// 远程信息
        /// </summary>
        public string Remote { get; set; }

        /// <summary>
        /// 远程编号
        /// </summary>
        public int RemoteID { get; set; }

        /// <summary>
        /// 远程MTPC的IP
        /// </summary>
        public string ServerMtpcIp { get; set; }

        /// <summary>
        /// 构建服务器名称
        /// </summary>
        public string BuildServerName()
        {
            // A null or whitespace-only ServerName falls back to the numeric ServerID, e.g.
            // ServerID 3 gives "3".
            var name = (ServerName ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(name))
            {
                name = ServerID.ToString();
            }
            return name;
        }
    }
}
