/*
 * Runs each plugin in a separate TruckPluginProcess and keeps the resulting Plugin objects in one
 * shared list, looked up by product guid. Init registers the host's IPC channel once. LoadPlugin
 * then starts a process with a fresh port name and waits on a named event of that same name until
 * the child reports that the plugin is served. It then connects a remoting proxy and stores the
 * Plugin. The list lock also guards the one-time channel setup, so LoadPluginAsync can load on
 * pool threads while others query or remove plugins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Threading.Tasks;
using Truck.Configuration.IPlugin;

namespace Truck.Host
{
    /// <summary>
    /// Loads each plugin into its own TruckPluginProcess and keeps the loaded plugins by product
    /// guid.
    /// </summary>
    public class PluginController
    {
        private static readonly TimeSpan LoadTimeout = TimeSpan.FromMinutes(1);
        private static readonly PluginController instance = new PluginController();
        private readonly List<Plugin> _plugins = new List<Plugin>();
        private IpcChannel _channel;

        private PluginController()
        {
        }

        public static PluginController Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Opens the host's channel, over which plugins call back (events, the setup gateway).
        /// Call it once at startup, before loading plugins.
        /// </summary>
        public void Init()
        {
            // The list lock doubles as Init's guard, so concurrent calls register one channel and
            // later calls return at the null check.
            lock (_plugins)
            {
                if (_channel != null)
                {
                    return;
                }
                // Full filtering lets plugins pass object references such as callbacks back into
                // the host.
                var serverProvider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
                // Named after its port, so that it doesn't take the default name "ipc" from other channels.
                var portName = "TruckHost_" + Process.GetCurrentProcess().Id;
                var properties = new Hashtable { { "portName", portName }, { "name", portName } };
                _channel = new IpcChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider);
                ChannelServices.RegisterChannel(_channel, false);
            }
        }

        public bool IsLoaded(string guid)
        {
            return GetPlugin(guid) != null;
        }

        public Plugin GetPlugin(string guid)
        {
            lock (_plugins)
            {
                // An unknown or null guid gives null, and with duplicate guids the first plugin
                // added wins.
                return _plugins.FirstOrDefault(plugin => plugin.ObjGuid == guid);
            }
        }

        public Task<Plugin> LoadPluginAsync(PluginCatalogEntry entry, string guid, string productType)
        {
            return Task.Run(() => LoadPlugin(entry, guid, productType));
        }

        /// <summary>
        /// Starts TruckPluginProcess (beside this assembly) for the entry's assembly and waits until
        /// it serves the plugin. Throws when the process ends or takes over a minute first.
        /// </summary>
        public Plugin LoadPlugin(PluginCatalogEntry entry, string guid, string productType)
        {
            // A new guid per load gives every child its own port and event name, "TruckPlugin_"
            // followed by 32 hex digits.
            string portName = "TruckPlugin_" + Guid.NewGuid().ToString("N");
            string processPath = Path.Combine(Path.GetDirectoryName(typeof(PluginController).Assembly.Location), "TruckPluginProcess.exe");
            string arguments = string.Format("\"{0}\" {1} {2}", entry.AssemblyPath, portName, Process.GetCurrentProcess().Id);

            // The event must exist before the child starts, because the child opens it by this
            // name and sets it once the plugin is served.
            using (var ready = new EventWaitHandle(false, EventResetMode.ManualReset, portName))
            {
                Process process = Process.Start(new ProcessStartInfo(processPath, arguments) { UseShellExecute = false, CreateNoWindow = true });
                var stopwatch = Stopwatch.StartNew();
                // Polling every 100 ms means a crashed child or the one-minute limit is noticed
                // without waiting forever on the event.
                while (!ready.WaitOne(100))
                {
                    if (process.HasExited)
                    {
                        throw new InvalidOperationException(string.Format("TruckPluginProcess for {0} ended with exit code {1}", entry.Name, process.ExitCode));
                    }
                    if (stopwatch.Elapsed > LoadTimeout)
                    {
                        // The process is killed before throwing, so a child that never reported
                        // ready does not keep running.
                        process.Kill();
                        throw new TimeoutException(string.Format("TruckPluginProcess for {0} did not start the plugin in time", entry.Name));
                    }
                }

                string url = "ipc://" + portName + "/";
                // The proxy is built locally; the child is first contacted when a member of the
                // plugin is called.
                var remotePlugin = new RemotePlugin((PluginBase)Activator.GetObject(typeof(PluginBase), url + "Plugin"));
                var plugin = new Plugin(remotePlugin, process, url) { ObjGuid = guid, ProductType = productType };
                lock (_plugins)
                {
                    _plugins.Add(plugin);
                }
                process.EnableRaisingEvents = true;
                return plugin;
            }
        }

        /// <summary>
        /// A plugin that is not in the list leaves the list unchanged.
        /// </summary>
        internal void Remove(Plugin plugin)
        {
            lock (_plugins)
            {
                _plugins.Remove(plugin);
            }
        }
    }
}
