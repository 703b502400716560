using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Truck.Configuration.IPlugin;

namespace TruckPluginProcess
{
    /// <summary>
    /// Made inside the plugin's domain, where it creates and serves the plugin.
    /// </summary>
    public class PluginLoader : MarshalByRefObject
    {
        /// <summary>
        /// Creates the plugin on a new STA thread, serves it at ipc://portName/Plugin and its panel
        /// at ipc://portName/View, then keeps that thread's dispatcher running for the plugin's UI.
        /// Returns once both are served and throws when the plugin could not be made.
        /// </summary>
        public void Start(string assemblyPath, string portName, string processDirectory)
        {
            // The plugin API assembly is taken from the process folder when the plugin folder has
            // no copy of it.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string file = Path.Combine(processDirectory, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };

            // Host callbacks (events, the setup gateway) reach the plugin as object references, so
            // the channel accepts them.
            var serverProvider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            var properties = new Hashtable { { "portName", portName } };
            ChannelServices.RegisterChannel(new IpcChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider), false);

            Exception error = null;
            var served = new ManualResetEvent(false);
            var uiThread = new Thread(() =>
            {
                try
                {
                    Type pluginType = Assembly.LoadFrom(assemblyPath).GetExportedTypes()
                        .First(type => typeof(PluginBase).IsAssignableFrom(type) && !type.IsAbstract);
                    var plugin = (PluginBase)Activator.CreateInstance(pluginType);
                    RemotingServices.Marshal(plugin, "Plugin");

                    FrameworkElement panel = plugin.GetConfigurationPanel();
                    if (panel != null)
                    {
                        INativeHandleContract view = FrameworkElementAdapters.ViewToContractAdapter(panel);
                        RemotingServices.Marshal((MarshalByRefObject)view, "View");
                        // Held for the life of the process, so the panel stays served however
                        // late the host asks for it.
                        view.AcquireLifetimeToken();
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }

                served.Set();
                if (error == null)
                {
                    Dispatcher.Run();
                }
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            served.WaitOne();

            if (error != null)
            {
                // Only the text crosses back to the default domain, which may not know the
                // exception's type.
                throw new InvalidOperationException(string.Format("Plugin {0} could not be started: {1}", assemblyPath, error));
            }
        }
    }
}
