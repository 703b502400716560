/*
 * Gives a loaded plugin a way back into the host: the plugin calls it through .NET remoting to
 * read the configured setup and other products' parameter values. GetSetup builds a snapshot of
 * the wizard networks and of every selected device with its IP addresses and product versions,
 * then returns it serialized as XML. GetProductParameterValue finds a product by guid across the
 * cached host data and asks that product's own plugin for the value. Both read from clones of the
 * shared caches, and both return null on failure instead of throwing.
 */
namespace Truck.Unity.Configuration.Lib
{
    using global::Lib.Base;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;

    using Truck.Configuration.IPlugin;
    using Truck.Configuration.TruckSetup;
    using Truck.Model.Configuration;
    using Truck.Model.Configuration.Wizard;
    using Truck.Unity.Configuration.Data;
    using Product = Truck.Configuration.TruckSetup.Product;
    using Device = Truck.Configuration.TruckSetup.Device;

    /// <summary>
    /// Derives from MarshalByRefObject, so a plugin running in another application domain calls
    /// these methods on this single host object through a proxy.
    /// </summary>
    [Serializable]
    public class TruckSetupGateway : MarshalByRefObject, ITruckSetupGateway
    {
        public TruckSetupGateway(string pluginName)
        {
            PluginName = pluginName;
            // Reports the version of the assembly that defines PluginBase, so a plugin can tell
            // which plugin API the host was built with.
            TruckManagerPluginApiVersion = Assembly.GetAssembly(typeof(PluginBase)).GetName().Version;
        }

        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting runtime never expires this object while plugins
            // still hold a reference to it.
            return null;
        }

        public Version TruckManagerPluginApiVersion { get; set; }

        public string PluginName { get; set; }

        /// <summary>
        /// Converts a product's version string into a Version with at least four parts; an empty or
        /// unparsable string gives 0.0.0.0.
        /// </summary>
        private Version GetVersion(Truck.Model.Configuration.Product item)
        {
            try
            {
                if (string.IsNullOrEmpty(item.ProductVersion))
                {
                    return new Version(0, 0, 0, 0);
                }

                var version = new Version(item.ProductVersion);
                return version.Revision > 0 ? version : new Version(version.Major, version.Minor, Math.Max(version.Build, 0), 0);
            }
            catch (Exception ex)
            {
                string message = string.Format("[GetSetup => GetVersion]Get Product (type:{0},name:{1} version:{2} failed, exception:{3}", 
                    item.ProductType, item.ProductName, item.ProductVersion, ex.Message);
                Logger.Error("Refreshlib.log", message);
                return new Version(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Get the Truck setup.
        /// </summary>
        /// <returns>Truck setup XML string.</returns>
        public string GetSetup()
        {
            Logger.Info("Refreshlib.log", "[GetSetup]GetTruckSetup start. PluginName: " + PluginName);
            TruckSetup result = new TruckSetup();
            List<Device> devices = new List<Device>();

            List<Network> networks = new List<Network>();
            // The devices in the result come from this clone, one Device per CommonData, in list
            // order.
            List<CommonData> datas = DataCache.Instance.CloneSelectDatas(false);

            try
            {
                // get network info defined by Wizard, not by the device itself
                WizardData wd = WizardDataCache.Instance.Clone(false);
                if (wd != null)
                {
                    // Each wizard Ethernet entry becomes one Network; when no wizard data exists,
                    // the network list stays empty.
                    networks.AddRange(from ethernet in wd.Ethernets
                                      select new Network
                                      {
                                          Name = ethernet.LanName,
                                          SubnetMask = ethernet.SubnetMask,
                                          DefaultGateway = ethernet.GatewayMask
                                      });
                }

                result.Networks = new ReadOnlyCollection<Network>(networks);

                for (int i = 0, len = datas.Count; i < len;i++)
                {
                    CommonData temp = datas[i];
                    // Pending edits in ModifyData take precedence, so the plugin sees the setup as
                    // the user has changed it, not the last saved one.
                    CommonData tempModifyData = temp.ModifyData ?? temp;

                    List<string> IPAddresses = new List<string>();
                    List<Product> products = new List<Product>();

                    try
                    {
                        // A null IP string is recorded as an empty entry, so the address list
                        // keeps one slot per NIC.
                        tempModifyData.HostNicDtos.ForEach(item => IPAddresses.Add(item.IPAddress.ToStringIP() ?? ""));
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Refreshlib.log", string.Format("[GetSetup]{0}({1})'s IP is invalid when GetSetup(), use the original IP instead", tempModifyData.HostName, tempModifyData.DeviceType), ex);
                        // The list is cleared before the fallback, so the addresses from the
                        // edited and the original data are never mixed.
                        IPAddresses.Clear();
                        temp.HostNicDtos.ForEach(item => IPAddresses.Add(item.IPAddress.ToStringIP() ?? ""));
                    }

                    // Each product carries its type, normalized version and guid. The plugin
                    // reference itself is not copied into the setup.
                    tempModifyData.Products.ForEach(item =>
                    {
                        var product = new Product
                        {
                            Type = item.ProductType,
                            Version = GetVersion(item),
                            Guid = item.UniqueGuid
                        };
                        products.Add(product);
                    });

                    var device = new Device()
                    {
                        DeviceFamily = tempModifyData.DeviceFamily,
                        DeviceType = tempModifyData.DeviceType,
                        Name = tempModifyData.HostName,
                        Guid = tempModifyData.UniqueGuid,
                        IPAddresses = new ReadOnlyCollection<string>(IPAddresses),
                        Products = new ReadOnlyCollection<Product>(products)
                    };
                    devices.Add(device);
                }

                result.Devices = new ReadOnlyCollection<Device>(devices);

                // Any exception while building or serializing is caught below, and null is
                // returned instead.
                string truckSetupXML = result.Serialize();

                // An empty serialized string is still returned; it just isn't logged as a success.
                if (!string.IsNullOrEmpty(truckSetupXML))
                {
                    Logger.Info("Refreshlib.log", "[GetSetup]GetTruckSetup successfully !!!! PluginName: " + PluginName);
                }

                return truckSetupXML;
            }
            catch (Exception ex)
            {
                Logger.Error("Refreshlib.log", "[GetSetup]exception. PluginName: " + PluginName, ex);
            }

            Logger.Error("Refreshlib.log", "[GetSetup]GetTruckSetup failed !!!! PluginName: " + PluginName);
            return null;
        }

        /// <summary>
        /// Get the product's parameter value.
        /// </summary>
        /// <param name="productGuid">plugin unique guid.</param>
        /// <param name="parameterId">parameter id.</param>
        /// <returns>parameter value.</returns>
        public string GetProductParameterValue(string productGuid, string parameterId)
        {
            Logger.Info("Refreshlib.log", string.Format("[GetProductParameterValue]GetProductParameterValue start:prodcutGuid {0}, parameterId {1}, PluginName: {2}", productGuid, parameterId, PluginName));
            List<CommonData> datas = DataCache.Instance.CloneSelectDatas(true);
            foreach (CommonData data in datas)
            {
                // Only the first product with the guid in each host's data is asked. An empty
                // answer moves the search on to the next host.
                Truck.Model.Configuration.Product product = data.Products.FirstOrDefault(item => productGuid.Equals(item.UniqueGuid));
                if (product != null)
                {
                    try
                    {
                        // This is a remote call into the plugin that owns the product, which may
                        // run in another application domain.
                        string res = product.Plugin.RemotePlugin.GetParameterValue(parameterId);
                        if (!string.IsNullOrEmpty(res))
                        {
                            Logger.Info("Refreshlib.log", "[GetProductParameterValue]GetProductParameterValue successfully ,res:" + res + " PluginName: " + PluginName);
                            return res;
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Error("Refreshlib.log", "[GetProductParameterValue]exception. PluginName: " + PluginName, exception);
                        // A failing plugin is reported with its host's data, and the search
                        // continues with the remaining hosts.
                        ExceptionMessageUnity.DealWithPluginExceptionAction(null, data, exception, string.Format("{0}, PluginName: {1}", "GetProductParameterValue", PluginName));
                    }
                }
            }

            // Reached when no product has the guid, or when every matching plugin returned empty
            // or threw.
            Logger.Error("Refreshlib.log", "[GetProductParameterValue]GetProductParameterValue failed !!!! PluginName: " + PluginName);
            return null;
        }

    }
}
