/*
 * Prepares a product's model for display: it points the product's remote events at this model's
 * handlers, copies the product's identity into properties, and creates the plugin's view if it has
 * none. Base initialization runs last.
 */
using Truck.Configuration.IPlugin;
using Truck.Configuration.Plugin.Events;
using Truck.Controls.Common;
using Truck.Model.Configuration;
using System.Windows;
using Lib.Base;
using LogUtils = Truck.Unity.Logger;

namespace Truck.Controls.Configuration.RightPanel
{
    /// <summary>
    /// 器件模型
    /// </summary>
    public class TabletProductModel : ProductModelBase
    {
        public TabletProductModel(CommonData data, ResizeWindowUnity resizeWindowUnity) : base(data, resizeWindowUnity)
        {
        }

        public override void Init(Product product)
        {
            // Creates the event holder when missing so the assignments below never dereference
            // null; plain assignment replaces any handlers set earlier.
            if (product.RemoteEvent == null)
            {
                product.RemoteEvent = new RemoteEvent();
            }
            product.RemoteEvent.ConfigurationChanged = RemotePlugin_ConfigurationChanged;
            product.RemoteEvent.PluginIsBusy = RemotePlugin_PluginIsBusy;
            product.RemoteEvent.PluginIsReady = RemotePlugin_PluginIsReady;
            product.RemoteEvent.SwitchedToAdvancedView = RemotePlugin_SwitchedToAdvancedView;
            product.RemoteEvent.SwitchedToBasicView = RemotePlugin_SwitchedToBasicView;

            IsExpanded = true;
            // An empty or missing name falls back to the type, so a product with no name shows its
            // type instead.
            ProductName = product.ProductName.IsNullOrEmpty() ? product.ProductType : product.ProductName;
            ProductGUID = product.UniqueGuid;
            ProductType = product.ProductType;
            ProductVersion = product.ProductVersion;
            if (product.Plugin != null)
            {
                Plugin = product.Plugin;
                PluginPanel = product.Plugin.View;
                // Asks the plugin to build its view only when none exists.
                if (PluginPanel == null)
                {
                    try
                    {
                        product.Plugin.CreateView();
                        PluginPanel = product.Plugin.View;
                    }
                    catch (System.Exception ex)
                    {
                        // A failed build is logged and Init continues with PluginPanel still null.
                        LogUtils.Error(@"TruckManager.log", " CreateView error", ex);
                    }
                }
            }
            base.Init(product);
        }
    }
}
