/*
 * Public entry point for device discovery, plus the singleton that owns the discovery server. Each
 * request method follows the same steps: build a command, fill in its target and callbacks,
 * register it with CommandUnity, send the request through Discovery.Instance.DiscoveryApi and
 * start the command's timeout timer. Replies and timeouts then finish the command by themselves.
 * If any step throws, the command is disposed, the error is logged and the bool methods return
 * false. Discovery creates the server, routes hello and signature messages to
 * DiscoveryHelper.DiscoverHandle and removes a device from DiscoveryCache on a bye message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Torbetor.Discovery;
using Lib.Base;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery.Commands;

namespace Truck.Unity.Configuration.Discovery
{
    public static class DiscoveryUnity
    {
        /// <summary>
        /// Clears all pending commands and then disposes the discovery server. Discovery.Instance
        /// is static readonly with a private constructor, so the server is not created again
        /// afterwards.
        /// </summary>
        public static void Dispose()
        {
            CommandUnity.Instance.Dispose();
            Discovery.Instance.Dispose();
        }

        /// <summary>
        /// 启动一次发现机制，超时后重新发现。
        /// </summary>
        /// <param name="isClearCache">是否清除数据缓存</param>
        /// <param name="isNewConfig">是否重新获取配置信息</param>
        public static bool DisCoverToData(Action<bool> dataAction, bool isClearCache, bool isNewConfig)
        {
            // Created outside the try so the catch can dispose it even when a later step fails.
            DiscoverToDataCommand command = new DiscoverToDataCommand();
            try
            {
                // Clears only DiscoveryCache and leaves DiscoveryCacheByIp as it is.
                if (isClearCache)
                {
                    DiscoveryCache.Instance.ClearData();
                }

                // Unlike the other request methods, this one sends the broadcast before the
                // command is configured and registered.
                Discovery.Instance.DiscoveryApi.Discover();
                command.NotifyAction = dataAction;
                // Each retry sends a fresh broadcast that has no target argument.
                command.RetryAction = () =>
                {
                    Logger.Info("KeepAlive.log", "re-discover Start");

                    Discovery.Instance.DiscoveryApi.Discover();
                };

                command.isNewConfig = isNewConfig;
                CommandUnity.Instance.Add(command);
                command.Start();
            }
            catch (Exception ex)
            {
                // Dispose also queues the command for removal from CommandUnity, which undoes the
                // Add if it already happened.
                command.Dispose();

                Logger.Error("TruckManager.log", "DisCover error", ex);

                return false;
            }

            // True means only that the request was sent and the timer started. The data arrives
            // later through dataAction.
            return true;
        }

        /// <summary>
        /// 根据MAC单次发现设备
        /// </summary>
        public static bool RefreshClient(string macAddress, string guid, Action<CommonData> dataAction)
        {
            RefreshClientCommand command = new RefreshClientCommand();
            try
            {
                command.DeviceGuid = guid;
                command.RefreshAction = dataAction;
                command.MacAddress = macAddress;
                // The command passes its own MacAddress to this retry, so each resend targets the
                // same device.
                command.RetryAction = mac =>
                {
                    Logger.Info("TruckManager.log", "re-RefreshClient Start");

                    Discovery.Instance.DiscoveryApi.RefreshClient(mac);
                };

                // The command is registered before the request goes out, so it is already listed
                // when that request is sent.
                CommandUnity.Instance.Add(command);
                Discovery.Instance.DiscoveryApi.RefreshClient(macAddress);
                command.Start();
            }
            catch (Exception ex)
            {
                command.Dispose();

                Logger.Error("TruckManager.log", "RefreshClient error, param:guid=>" + guid, ex);

                return false;
            }

            return true;
        }

        public static bool ReachClient(string ipAddress, Action<CommonData> dataAction)
        {
            ReachCommand command = new ReachCommand();
            try
            {
                IPAddress ip;
                // TryParse leaves ip null when the string is not an address. For input "abc", the
                // exception thrown below is caught and the method returns false.
                IPAddress.TryParse(ipAddress, out ip);

                if (ip == null)
                {
                    throw new Exception("string-format is error,it can not be covered a IPAddress");
                }

                // The string form is stored because ReachCommand compares reported NIC IPs with it
                // as strings and reparses it for each retry.
                command.IpAddress = ipAddress;
                command.RefreshAction = dataAction;
                command.RetryAction = ip1 =>
                {
                    Logger.Info("TruckManager.log", "re-ReachClient Start");

                    Discovery.Instance.DiscoveryApi.ReachClient(ip1);
                };

                CommandUnity.Instance.Add(command);
                Discovery.Instance.DiscoveryApi.ReachClient(ip);
                command.Start();
            }
            catch (Exception ex)
            {
                command.Dispose();

                Logger.Error("TruckManager.log", "Reach One Client by ip error,param:ip=>" + ipAddress, ex);

                return false;
            }

            return true;
        }

        /// <summary>
        /// 连接设备修改IP
        /// </summary>
        /// <param name="nicDtos">期望的网卡配置</param>
        /// <param name="guid">设备Guid</param>
        public static void ChangeClientsIPConfigurations(List<DiscoveryHostNicDto> nicDtos, string guid, Action<CommonData, bool> dataAction, bool isRoot)
        {
            ChangeClientsIPCommand command = new ChangeClientsIPCommand();
            try
            {
                command.IsRoot = isRoot;
                command.DeviceId = guid;
                command.ExpectNicDtos = nicDtos;
                command.RefreshAction = dataAction;
                // ExpectNicDtos shares the caller's list for matching. NicDtos gets its own copy
                // because Dispose clears NicDtos.
                command.NicDtos = new List<DiscoveryHostNicDto>(nicDtos);
                command.RetryAction = ips =>
                {
                    Logger.Info("TruckManager.log", "re-ChangeClientsIPConfigurations Start");

                    Discovery.Instance.DiscoveryApi.ChangeClientsIPConfigurations(ips);
                };

                CommandUnity.Instance.Add(command);
                Discovery.Instance.DiscoveryApi.ChangeClientsIPConfigurations(nicDtos);
                command.Start();
            }
            catch (Exception ex)
            {
                // Dispose does not invoke RefreshAction, so a failure here is only logged and
                // dataAction is never called.
                command.Dispose();

                Logger.Error("TruckManager.log", string.Format("Change Client ip error,hostname:{0},mac:{1}", 
                    nicDtos.ToJsonInTM(), guid), ex);
            }
        }

        public static void ChangeClientHostName(string hostName, string macAddress, string guid, Action<CommonData, bool> dataAction, bool isRoot)
        {
            ChangeClientHostNameCommand command = new ChangeClientHostNameCommand();
            try
            {
                command.IsRoot = isRoot;
                command.DeviceGuid = guid;
                command.HostName = hostName;
                command.RefreshAction = dataAction;
                command.MacAddress = macAddress;
                command.RetryAction = (name, mac)
                    =>
                    {
                        Logger.Info("TruckManager.log", "re-ChangeClientHostName Start");

                        Discovery.Instance.DiscoveryApi.ChangeClientHostName(name, mac);
                    };

                CommandUnity.Instance.Add(command);
                Discovery.Instance.DiscoveryApi.ChangeClientHostName(hostName, macAddress);
                command.Start();
            }
            catch (Exception ex)
            {
                command.Dispose();

                Logger.Error("TruckManager.log", string.Format("Change Client HostName error,hostname:{0},mac:{1}", hostName, guid), ex);
            }
        }

        public static bool IsOnline(string deviceGuid)
        {
            // A device counts as online if its guid is in either DiscoveryCache or the by-IP cache
            // that ReachCommand fills.
            return DiscoveryCache.Instance.Exists(deviceGuid) || DiscoveryCacheByIp.Instance.Exists(deviceGuid);
        }

        public static void ClearDiscoveryCache()
        {
            DiscoveryCache.Instance.ClearData();
            DiscoveryCacheByIp.Instance.ClearData();
        }

        //KeepAlive
        /// <summary>
        /// 根据MAC单次发现设备，用于保活
        /// </summary>
        public static bool KeepAliveRefreshClient(string macAddress, string deviceGuid, string deviceName, Action<CommonData> dataAction)
        {
            // Follows the same flow as RefreshClient, but logs to KeepAlive.log and carries the
            // device name for its messages.
            KeepAliveRefreshClientCommand command = new KeepAliveRefreshClientCommand();
            try
            {
                Logger.Info("KeepAlive.log", "Start keep alive." + deviceName);
                command.DeviceName = deviceName;
                command.DeviceGuid = deviceGuid;
                command.MacAddress = macAddress;
                command.RefreshAction = dataAction;
                // The retry sends the same plain RefreshClient request, and only the log file and
                // message differ.
                command.RetryAction = mac =>
                {
                    Logger.Info("KeepAlive.log", "re-KeepAliveRefreshClient Start. " + deviceName);

                    Discovery.Instance.DiscoveryApi.RefreshClient(mac);
                };

                CommandUnity.Instance.Add(command);
                Discovery.Instance.DiscoveryApi.RefreshClient(macAddress);
                command.Start();
            }
            catch (Exception ex)
            {
                command.Dispose();

                Logger.Error("KeepAlive.log", "KeepAliveRefreshClient error, param:guid=>" + deviceGuid + deviceName, ex);

                return false;
            }

            return true;
        }

        /// <summary>
        /// 根据设备IP发现设备
        /// </summary>
        public static bool KeepAliveReachClient(string ipAddress, string deviceGuid, string deviceName, Action<CommonData> dataAction)
        {
            KeepAliveReachCommand command = new KeepAliveReachCommand();
            try
            {
                IPAddress ip;
                // Here the TryParse result itself is checked, unlike ReachClient, which tests the
                // parsed value for null.
                if (!IPAddress.TryParse(ipAddress, out ip))
                {
                    throw new Exception("string-format is error,it can not be covered a IPAddress." + deviceName);
                }

                Logger.Info("KeepAlive.log", "Start keep alive." + deviceName);

                command.DeviceName = deviceName;
                command.DeviceGuid = deviceGuid;
                command.IpAddress = ipAddress;
                command.RefreshAction = dataAction;
                command.RetryAction = ip1 =>
                {
                    Logger.Info("KeepAlive.log", "re-KeepAliveReachClient Start." + deviceName);

                    Discovery.Instance.DiscoveryApi.ReachClient(ip1);
                };

                CommandUnity.Instance.Add(command);
                Discovery.Instance.DiscoveryApi.ReachClient(ip);
                command.Start();
            }
            catch (Exception ex)
            {
                command.Dispose();

                Logger.Error("KeepAlive.log", "KeepAliveReachClient by ip error,param:ip=>" + ipAddress + deviceName, ex);

                return false;
            }

            return true;
        }
    }


    internal class Discovery
    {
        /// <summary>
        /// The single instance, whose constructor builds and starts the server.
        /// </summary>
        internal static readonly Discovery Instance=new Discovery();

        private Discovery()
        {
            try
            {
                // Any failure during this setup is caught and logged, which can leave DiscoveryApi
                // null. Later requests then throw inside their own try blocks and return false.
                DiscoveryApi = new Torbetor.Discovery.Server.DiscoveryServer(@"C:\TORBETORLogs\Truck Manager\DiscoveryLib.log",
            Torbetor.Discovery.Server.LogLevel.Standard);

                // An empty or missing configured version falls back to the built-in default.
                DiscoveryApi.SetMinCompatibleVersion(Version.Parse(ConfigDataCache.DiscoveryCompatibleVersion.IsNullOrEmpty()
                    ? "01.00.17"
                    : ConfigDataCache.DiscoveryCompatibleVersion));

                // Hello messages and signature replies share one handler,
                // DiscoveryHelper.DiscoverHandle. Bye messages only remove the device from
                // DiscoveryCache.
                DiscoveryApi.SetClientSignatureReceivedEventCallBack(OnSignatureReceived);
                DiscoveryApi.SetHelloMessageReceivedEventCallBack(OnHelloMsgReceived);
                DiscoveryApi.SetByeMessageReceivedEventCallBack(OnByeMsgReceived);
                DiscoveryApi.Start();
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "Init class error", ex);
            }
        }

        /// <summary>
        /// Settable, but the constructor is the only place shown that assigns it.
        /// </summary>
        internal Torbetor.Discovery.Server.DiscoveryServer DiscoveryApi { get; set; }

        /// <summary>
        /// Exceptions from the handler are caught and logged here, so they do not reach the
        /// discovery server's callback.
        /// </summary>
        private void OnSignatureReceived(DiscoverySignatureDto deviceDto)
        {
            try
            {
                DiscoveryHelper.DiscoverHandle(deviceDto);
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "OnSignatureReceived error", ex);
            }
        }

        private void OnByeMsgReceived(DiscoverySignatureDto deviceDto)
        {
            try
            {
                // The guid is the NIC MACs joined by '#'. MACs A and B give "#A#B", and Remove(0,
                // 1) drops the leading '#' to give "A#B". With no NICs the aggregate is empty,
                // Remove throws, and the catch logs it.
                var guid = deviceDto.Host.NICs.Aggregate("",
                    (current, discoveryHostNicDto) => current + "#" + discoveryHostNicDto.MACAddress).Remove(0, 1);

                DiscoveryCache.Instance.Remove(guid);
                Logger.Info("TruckManager.log", string.Format("OnByeMsgReceived,hostname:{0},mac:{1},guid:{2}", deviceDto.SourceNIC.IPAddress,
                            deviceDto.SourceNIC.MACAddress, guid));
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "OnByeMsgReceived error", ex);
            }
            
        }

        private void OnHelloMsgReceived(DiscoverySignatureDto deviceDto)
        {
            try
            {
                DiscoveryHelper.DiscoverHandle(deviceDto);
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "OnHelloMsgReceived error", ex);
            }
        }

        internal void Dispose()
        {
            // The null check covers a constructor that failed before assigning DiscoveryApi.
            if (DiscoveryApi != null)
            {
                DiscoveryApi.Dispose();
            }
        }
    }
}
