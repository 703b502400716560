/*
 * Publishes one Communicate object over a named IPC channel so another process can call into this
 * running instance, and hands that process a proxy to it. Run registers the channel, then marshals
 * the object under the URI "Communicate". That URI, together with the port name, forms the url
 * constant that GetCommunicate connects to.
 */
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Truck.Unity;
using Truck.Unity.Configuration.Data;

namespace Truck.Main
{
    #region 提供IPC调用接口

    public static class IPCUnity
    {
        /// <summary>
        /// IPC通信的名字
        /// </summary>
        private const string _portName = "TruckManager";

        public static void Run()
        {
            RegisterChannel();
            RegisterObject();
        }

        private const string url = "ipc://" + _portName + "/Communicate";

        /// <summary>
        /// 注册IPC通道
        /// </summary>
        private static void RegisterChannel()
        {
            Logger.Info("Communicate.log", $"Register IPC Channel {_portName} start");

            // Low type filtering limits which types the binary formatter will deserialize from
            // incoming calls.
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider
            {
                TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low
            };
            BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();

            ChannelServices.RegisterChannel(
                new IpcChannel(new Hashtable { { "portName", _portName } }, clientProvider, serverProvider), false);

            Logger.Info("Communicate.log", $"Register IPC Channel {_portName} end");
        }

        /// <summary>
        /// 注册可供调用的对象
        /// </summary>
        private static void RegisterObject()
        {
            Communicate communicate = new Communicate();
            Logger.Info("Communicate.log", $"Listening on ipc://{_portName}/Communicate");
            RemotingServices.Marshal(communicate, "Communicate", typeof(ICommunicate));
        }

        public static ICommunicate GetCommunicate()
        {
            // Returns a proxy only, with no contact made until a method is called on it, so a
            // missing server shows up as an exception on that first call.
            return (ICommunicate)System.Activator.GetObject(typeof(ICommunicate), url);
        }
    }

    #endregion 提供IPC调用接口
}
