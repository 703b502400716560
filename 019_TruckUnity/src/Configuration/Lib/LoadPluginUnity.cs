/*
 * Loads the plugin assembly for each product of a host and attaches it to that product. The plugin
 * is found by convention at PluginPath\<type>_<version>\<type>_<version>.dll, and a plugin that is
 * already loaded is reused by its unique guid. After a successful load, the code fetches the
 * plugin's first-level parameter file and icon in a background task, then wires the plugin's
 * remote events to the product. Finally the caller's callback runs with the plugin, or with nulls
 * on failure. The synchronous and async paths differ mainly in whether they wait for that
 * background task.
 */
namespace Truck.Unity.Configuration.Lib
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    using Truck.Configuration.IPlugin;
    using Truck.Configuration.Plugin.Events;
    using Truck.Host;
    using Truck.Model.Configuration;
    using Truck.Unity.Configuration.Data;

    public static class LoadPluginUnity
    {
        /// <summary>
        /// Runs once, before the first use of the class, so the plugin folder exists before any
        /// load builds a path under it.
        /// </summary>
        static LoadPluginUnity()
        {
            try
            {
                if (!Directory.Exists(FileUnity.PluginPath))
                {
                    Directory.CreateDirectory(FileUnity.PluginPath);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the type still initializes; later loads
                // then report a missing dll instead.
                Logger.Error("TruckManager.log", "Init class LoadPluginUnity error ", ex);
            }
        }

        /// <summary>
        /// load plugin async.
        /// if the plugin has loaded, it will return directly.
        /// </summary>
        /// <param name="uniqueGuid">plugin guid.</param>
        /// <param name="productTypeVersion">plugin type and version.</param>
        /// <param name="hostName">hostname.</param>
        /// <param name="productType">plugin type.</param>
        /// <returns>plugin model.</returns>
        private static async Task<Plugin> LoadPluginAsync(string uniqueGuid, string productTypeVersion, string hostName, string productType)
        {
            // Any failure is logged and turned into a null result, so callers only need to check
            // for null.
            try
            {
                Plugin plugin = null;

                // The guid is the cache key: a second product with the same guid gets the already
                // loaded instance rather than a second copy.
                if (!PluginController.Instance.IsLoaded(uniqueGuid))
                {
                    // For example, productTypeVersion "Mixer_2.0" resolves to
                    // PluginPath\Mixer_2.0\Mixer_2.0.dll.
                    string assemblyPath = Path.Combine(Path.Combine(FileUnity.PluginPath, productTypeVersion), string.Format("{0}.dll", productTypeVersion));

                    if (!File.Exists(assemblyPath))
                    {
                        Logger.Error("PluginLib.log", string.Format("[{0}][{1}]. async load plugin error.don't exist the file:{2}", productTypeVersion, hostName, assemblyPath));

                        return null;
                    }

                    PluginCatalogEntry entry = new PluginCatalogEntry() { AssemblyPath = assemblyPath, Name = productTypeVersion };

                    plugin = await PluginController.Instance.LoadPluginAsync(entry, uniqueGuid, productType);
                }
                else
                {
                    plugin = PluginController.Instance.GetPlugin(uniqueGuid);
                }

                // The gateway is attached only when the plugin has none, so a reused plugin keeps
                // the gateway and name it got on its first load.
                if (plugin != null && plugin.RemotePlugin.TruckSetupGateway == null)
                {
                    // The gateway name only labels the caller in the gateway's logs, for example
                    // "HostName: H1, Product: Mixer".
                    plugin.RemotePlugin.TruckSetupGateway = new TruckSetupGateway(string.Format("HostName: {0}, Product: {1}", hostName, plugin.ProductType));
                }

                return plugin;
            }
            catch (Exception ex)
            {
                Logger.Error("PluginLib.log", string.Format("[{0}][{1}]. async load plugin error ", productTypeVersion, hostName), ex);
            }

            return null;
        }

        /// <summary>
        /// load the plugins to the products async.
        /// </summary>
        /// <param name="dataInfo">product's data.</param>
        /// <param name="callPluginApiAction">call 'ResolvePluginApi' function.</param>
        public static void LoadPluginAsync(CommonData dataInfo, Action<Plugin, Product> callPluginApiAction = null)
        {
            // With no products the ForEach below does nothing, so this is the only call the
            // callback gets; with products, it gets one call per product instead.
            if (dataInfo.Products.Count <= 0 && callPluginApiAction != null)
            {
                callPluginApiAction(null, null);
            }

            // The async lambda becomes a fire-and-forget delegate for List.ForEach, so this method
            // returns once each product reaches its first await. Products then finish
            // independently and in no set order.
            dataInfo.Products.ForEach(async product =>
            {
                // The combined type_version string names both the plugin folder and the dll, for
                // example "Mixer_2.0".
                string productTypeVersion = string.Format("{0}_{1}", product.ProductType, product.ProductVersion);
                try
                {
                    Plugin plugin = await LoadPluginAsync(product.UniqueGuid, productTypeVersion, dataInfo.HostName, product.ProductType);
                    if (plugin != null)
                    {
                        product.Plugin = plugin;
                        // Here the background work is awaited, so events are registered and the
                        // callback runs only after the first-level XML and icon have been handled.
                        await Task.Factory.StartNew(() =>
                        {
                            // load the plugin config file xml
                            UpdateFirstLevelXml(dataInfo, plugin, product.ProductType, productTypeVersion, dataInfo.HostName);
                            GetConfigFileIcon(plugin, product.ProductType, product.ProductVersion);
                        });
                        // Needs product.Plugin, which is set just above.
                        RegisterEvent(product);
                    }

                    // The callback also runs when the load returned null; product.Plugin is then
                    // whatever the product already held, which may be null.
                    if (callPluginApiAction != null)
                    {
                        callPluginApiAction(product.Plugin, product);
                    }
                }
                catch (Exception ex)
                {
                    // An exception from any step, the callback included, is logged and reported to
                    // the callback as (null, null), so the caller loses which product failed.
                    Logger.Error("PluginLib.log", string.Format("[{0}_{1}][{2}]. async load plugin error ", product.ProductType, product.ProductVersion, dataInfo.HostName), ex);

                    if (callPluginApiAction != null)
                    {
                        callPluginApiAction(null, null);
                    }
                }
            });
        }

        /// <summary>
        /// register the remote plugin events to the product.
        /// </summary>
        /// <param name="product">product</param>
        private static void RegisterEvent(Product product)
        {
            // An existing RemoteEvent is reused, so after a reload the plugin's events still reach
            // the same handler object the product already has.
            if (product.RemoteEvent == null)
            {
                product.RemoteEvent = new RemoteEvent();
            }

            // Each of the five plugin notifications is routed to the matching handler on the
            // product's RemoteEvent.
            product.Plugin.RemotePlugin.SetConfigurationChanged(new ConfigurationChangedEventHandler(product.RemoteEvent.RemotePlugin_ConfigurationChanged));
            product.Plugin.RemotePlugin.SetSwitchedToAdvancedView(new SwitchedToAdvancedViewEventHandler(product.RemoteEvent.RemotePlugin_SwitchedToAdvancedView));
            product.Plugin.RemotePlugin.SetSwitchedToBasicView(new SwitchedToBasicEventHandler(product.RemoteEvent.RemotePlugin_SwitchedToBasicView));
            product.Plugin.RemotePlugin.SetPluginIsBusy(new PluginIsBusyEventHandler(product.RemoteEvent.RemotePlugin_PluginIsBusy));
            product.Plugin.RemotePlugin.SetPluginIsReady(new PluginIsReadyEventHandler(product.RemoteEvent.RemotePlugin_PluginIsReady));
        }

        /// <summary>
        /// Same steps as the private async loader, except that it builds the type_version name
        /// itself from productType and productVersion and blocks on the controller's load.
        /// </summary>
        private static Plugin LoadPlugin(string uniqueGuid, string productVersion, string hostName, string productType)
        {
            string productTypeVersion = string.Format("{0}_{1}", productType, productVersion);
            try
            {
                Plugin plugin = null;
                if (!PluginController.Instance.IsLoaded(uniqueGuid))
                {
                    string assemblyPath = Path.Combine(Path.Combine(FileUnity.PluginPath, productTypeVersion), string.Format("{0}.dll", productTypeVersion));

                    if (!File.Exists(assemblyPath))
                    {
                        Logger.Error("PluginLib.log", string.Format("[{0}][{1}]. load plugin error.don't exist the file:{2}", productTypeVersion, hostName, assemblyPath));

                        return null;
                    }

                    PluginCatalogEntry entry = new PluginCatalogEntry() { AssemblyPath = assemblyPath, Name = productTypeVersion };

                    plugin = PluginController.Instance.LoadPlugin(entry, uniqueGuid, productType);
                }
                else
                {
                    plugin = PluginController.Instance.GetPlugin(uniqueGuid);
                }

                if (plugin != null && plugin.RemotePlugin.TruckSetupGateway == null)
                {
                    plugin.RemotePlugin.TruckSetupGateway = new TruckSetupGateway(string.Format("HostName: {0}, Product: {1}", hostName, plugin.ProductType));
                }

                return plugin;
            }
            catch (Exception ex)
            {
                Logger.Error("PluginLib.log", string.Format("[{0}][{1}]. load plugin error ", productTypeVersion, hostName), ex);
            }

            return null;
        }

        /// <summary>
        /// load the plugins to the products.
        /// </summary>
        /// <param name="dataInfo">product's data.</param>
        /// <param name="callPluginApiAction">call 'ResolvePluginApi' function.</param>
        public static void LoadPlugin(CommonData dataInfo, Action<Plugin, Product> callPluginApiAction = null)
        {
            // With no products the ForEach below does nothing, so this is the only call the
            // callback gets.
            if (dataInfo.Products.Count <= 0 && callPluginApiAction != null)
            {
                callPluginApiAction(null, null);
            }

            dataInfo.Products.ForEach(product =>
            {
                try
                {
                    // Products are loaded one after another on the calling thread, in list order.
                    Plugin plugin = LoadPlugin(product.UniqueGuid, product.ProductVersion, dataInfo.HostName, product.ProductType);

                    string loadSucceedMsg = string.Format(
                        "Load Plugin succeed, plugin name: {0}, version: {1}, id:{2}",
                        product.ProductType,
                        product.ProductVersion,
                        product.UniqueGuid);
                    string loadFailedMsg = string.Format(
                        "Load Plugin failed, plugin name: {0}, version: {1}, id:{2}",
                        product.ProductType,
                        product.ProductVersion,
                        product.UniqueGuid);

                    if (plugin != null)
                    {
                        Logger.Info("PluginLib.log", loadSucceedMsg);

                        product.Plugin = plugin;

                        // The task is not awaited, so events are registered and the callback runs
                        // while the first-level XML and icon may still be loading in the
                        // background.
                        Task.Factory.StartNew(() =>
                        {
                            // load the plugin config file xml
                            UpdateFirstLevelXml(dataInfo, plugin, product.ProductType, product.ProductVersion, dataInfo.HostName);
                            GetConfigFileIcon(plugin, product.ProductType, product.ProductVersion);
                        });
                        RegisterEvent(product);
                    }
                    else
                    {
                        Logger.Info("PluginLib.log", loadFailedMsg);
                    }

                    // The callback runs whether or not the load succeeded; on failure it gets the
                    // product's existing Plugin value.
                    if (callPluginApiAction != null)
                    {
                        callPluginApiAction(product.Plugin, product);
                    }
                }
                catch (Exception ex)
                {
                    // A failure here, including one thrown by the callback, is logged and reported
                    // as (null, null). The loop then goes on to the next product.
                    Logger.Error("PluginLib.log", string.Format("[{0}_{1}][{2}]. load plugin error ", product.ProductType, product.ProductVersion, dataInfo.HostName), ex);

                    if (callPluginApiAction != null)
                    {
                        callPluginApiAction(null, null);
                    }
                }
            });
        }

        /// <summary>
        /// Load 'single' plugin.
        /// </summary>
        /// <param name="dataInfo">Common data.</param>
        /// <param name="product">Product.</param>
        /// <param name="callPluginApiAction">after load.</param>
        public static void LoadPluginSigle(CommonData dataInfo, Product product, Action<Plugin> callPluginApiAction = null)
        {
            // A null product returns at once, and the callback is not invoked.
            if (product == null)
            {
                return;
            }

            // The callback is first invoked with null before loading starts. It is invoked a
            // second time below, with the result or with null on error.
            if (callPluginApiAction != null)
            {
                callPluginApiAction(null);
            }

            try
            {
                // Uses the same synchronous loader as the bulk method, so an already loaded guid
                // is reused.
                Plugin plugin = LoadPlugin(product.UniqueGuid, product.ProductVersion, dataInfo.HostName, product.ProductType);

                string loadSucceedMsg = string.Format(
                    "Load Plugin succeed, plugin name: {0}, version: {1}, id:{2}",
                    product.ProductType,
                    product.ProductVersion,
                    product.UniqueGuid);
                string loadFailedMsg = string.Format(
                    "Load Plugin failed, plugin name: {0}, version: {1}, id:{2}",
                    product.ProductType,
                    product.ProductVersion,
                    product.UniqueGuid);

                if (plugin != null)
                {
                    Logger.Info("PluginLib.log", loadSucceedMsg);

                    product.Plugin = plugin;

                    // Not awaited: the callback below can run before the first-level config has
                    // been updated.
                    Task.Factory.StartNew(() =>
                    {
                        // load the plugin config file xml
                        UpdateFirstLevelXml(dataInfo, plugin, product.ProductType, product.ProductVersion, dataInfo.HostName);
                        GetConfigFileIcon(plugin, product.ProductType, product.ProductVersion);
                    });
                    RegisterEvent(product);
                }
                else
                {
                    Logger.Info("PluginLib.log", loadFailedMsg);
                }

                // On success this passes the new plugin; on a null load it passes the product's
                // previous Plugin value.
                if (callPluginApiAction != null)
                {
                    callPluginApiAction(product.Plugin);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("PluginLib.log", string.Format("[{0}_{1}][{2}]. load plugin error ", product.ProductType, product.ProductVersion, dataInfo.HostName), ex);

                if (callPluginApiAction != null)
                {
                    callPluginApiAction(null);
                }
            }
        }

        // load the plugin config file xml
        private static void UpdateFirstLevelXml(CommonData commonData, Plugin plugin, string productType, string productVersion, string hostName)
        {
            // Errors are caught here so that a failing plugin call does not stop
            // GetConfigFileIcon, which runs after this in the same task.
            try
            {
                // load the plugin config file xml
                Logger.Info("PluginLib.log", string.Format("[{0}_{1}][{2}].plugin update first level A/V setting Xml", productType, productVersion, hostName));
                // The file is obtained from the plugin through its remote interface, and the cache
                // is keyed by product type.
                FormatDataCache.Instance.UpdateFirstLevelConfig(plugin.RemotePlugin.GetFirstLevelParameterValuesFile(), productType);
            }
            catch (Exception ex)
            {
                Logger.Error("PluginLib.log", string.Format("[{0}_{1}][{2}].plugin update first level A/V setting Xml failed", productType, productVersion, hostName));
                // Besides logging, the failure is passed to the shared plugin exception handler
                // with the host's data and the name of the failed call.
                ExceptionMessageUnity.DealWithPluginExceptionAction(null, commonData, ex, "GetFirstLevelParameterValuesFile");
            }
        }

        /// <summary>
        /// get the config file icon.
        /// save the file to local path.
        /// </summary>
        /// <param name="plugin">plugin object.</param>
        /// <param name="productType">product type.</param>
        /// <param name="version">product version.</param>
        private static void GetConfigFileIcon(Plugin plugin, string productType, string version)
        {
            // Spaces in the type become underscores, for example version "2.0" and type "Audio
            // Mixer" give "2.0-Audio_Mixer.ico".
            string name = version + "-" + productType.Replace(" ", "_") + ".ico";
            // The folder is created outside the try, so an error here is not logged by this method
            // and escapes to the task that called it.
            string path = Path.Combine(FileUnity.ConfigurationPath, "file");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            try
            {
                var data = plugin.RemotePlugin.GetFileIcon();
                // A plugin with no icon leaves any existing file untouched.
                if (data == null || data.Length == 0)
                {
                    return;
                }

                // The file is rewritten only when it is missing or its size differs. A new icon
                // with the same byte length as the saved one is therefore not written.
                if (!File.Exists(Path.Combine(path, name)) || new FileInfo(Path.Combine(path, name)).Length != data.Length)
                {
                    // FileMode.Create truncates an existing file, so no bytes from a longer old
                    // icon remain.
                    using (FileStream fs = new FileStream(Path.Combine(path, name), FileMode.Create, FileAccess.ReadWrite))
                    {
                        fs.Write(data, 0, data.Length);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("PluginLib.log", "GetConfigFileIcon() exception.", exception);
            }
        }

        /// <summary>
        /// check the plugin whether exist.
        /// </summary>
        /// <returns>true/false.</returns>
        public static bool CheckPluginExist(CommonData data)
        {
            // An empty product list counts as "no plugin", so this returns false.
            if (data.Products.Count > 0)
            {
                foreach (Product temp in data.Products)
                {
                    // This uses the same folder and dll naming as the loaders, so a true result
                    // means each product's dll file exists at the path a loader will look for.
                    string path = Path.Combine(FileUnity.PluginPath, temp.ProductType + "_" + temp.ProductVersion);
                    string name = temp.ProductType + "_" + temp.ProductVersion + ".dll";
                    if (!File.Exists(Path.Combine(path, name)))
                    {
                        // Stops at the first product whose dll file is missing.
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
