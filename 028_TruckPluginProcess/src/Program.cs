using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TruckPluginProcess
{
    /// <summary>
    /// Runs one plugin for TruckManager; Truck.Host.PluginController starts it with three
    /// arguments: the plugin assembly path, the IPC port name to serve the plugin on (also the
    /// name of the host's event that is set once the plugin is served) and the host's process id.
    /// The process ends when the host goes away; the host kills it when it disposes the plugin.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                string assemblyPath = Path.GetFullPath(args[0]);
                string portName = args[1];
                Process host = Process.GetProcessById(int.Parse(args[2]));

                // The plugin gets a domain based in its own folder, so its dependencies and the files
                // it reads from its base directory are found beside it.
                var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(assemblyPath) };
                AppDomain domain = AppDomain.CreateDomain(Path.GetFileNameWithoutExtension(assemblyPath), null, setup);
                var loader = (PluginLoader)domain.CreateInstanceFromAndUnwrap(typeof(PluginLoader).Assembly.Location, typeof(PluginLoader).FullName);
                loader.Start(assemblyPath, portName, AppDomain.CurrentDomain.BaseDirectory);

                using (var ready = EventWaitHandle.OpenExisting(portName))
                {
                    ready.Set();
                }

                host.WaitForExit();
                Environment.Exit(0);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                Environment.Exit(1);
            }
        }
    }
}
