using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Diagnostics;
using System.Windows;

namespace Truck.Host
{
    /// <summary>
    /// A loaded plugin: its TruckPluginProcess, its remoted face and its panel in the host.
    /// </summary>
    public class Plugin
    {
        private readonly Process _process;
        private readonly string _url;
        private readonly object _disposeLock = new object();
        private bool _isDisposed;

        internal Plugin(RemotePlugin remotePlugin, Process process, string url)
        {
            RemotePlugin = remotePlugin;
            _process = process;
            _url = url;
            // PluginController turns on EnableRaisingEvents once the plugin is in its list.
            _process.Exited += Process_Exited;
        }

        /// <summary>
        /// Raised when the plugin is disposed with parentNeedReset, and when its process dies.
        /// </summary>
        public event EventHandler<Plugin> PluginDisposeHandler;

        /// <summary>
        /// Called on dispose with the isReloadPlugin flag; true when the process died.
        /// </summary>
        public Action<Plugin, bool> ReloadPluginAction { get; set; }

        public RemotePlugin RemotePlugin { get; private set; }

        /// <summary>
        /// Guid of the product the plugin belongs to; the controller finds plugins by it.
        /// </summary>
        public string ObjGuid { get; set; }

        public string ProductType { get; set; }

        /// <summary>
        /// The plugin's panel, null until CreateView.
        /// </summary>
        public FrameworkElement View { get; private set; }

        /// <summary>
        /// Makes View from the panel the plugin process serves. Call it on the UI thread.
        /// </summary>
        public void CreateView()
        {
            var contract = (INativeHandleContract)Activator.GetObject(typeof(INativeHandleContract), _url + "View");
            View = FrameworkElementAdapters.ContractToViewAdapter(contract);
        }

        /// <summary>
        /// Disposes the plugin and ends its process; later calls do nothing.
        /// </summary>
        /// <param name="isReloadPlugin">Passed to ReloadPluginAction.</param>
        /// <param name="parentNeedReset">Raise PluginDisposeHandler so the views holding the
        /// plugin let go of it.</param>
        public void Dispose(bool isReloadPlugin, bool parentNeedReset)
        {
            lock (_disposeLock)
            {
                if (_isDisposed)
                {
                    return;
                }
                _isDisposed = true;
            }

            _process.Exited -= Process_Exited;
            PluginController.Instance.Remove(this);
            try
            {
                if (!_process.HasExited)
                {
                    RemotePlugin.Dispose();
                    _process.Kill();
                }
            }
            catch (Exception)
            {
                // The process may be gone already; the plugin is disposed either way.
            }

            if (parentNeedReset && PluginDisposeHandler != null)
            {
                PluginDisposeHandler(this, this);
            }
            if (ReloadPluginAction != null)
            {
                ReloadPluginAction(this, isReloadPlugin);
            }
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            Dispose(true, true);
        }
    }
}
