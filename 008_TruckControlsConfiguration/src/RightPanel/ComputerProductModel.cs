/*
 * Prepares the right-panel model for a computer product by pointing the product's remote-plugin
 * callbacks at this model, copying its identity fields, getting the plugin's view (creating it
 * when absent) and then running the base initialization.
 */
using System;
using System.Windows;
using Truck.Configuration.IPlugin;
using Truck.Configuration.Plugin;
using Truck.Configuration.Plugin.Events;
using Truck.Model.Configuration;

namespace Truck.Controls.Configuration.RightPanel
{
    public class ComputerProductModel : ProductModelBase
    {
        public ComputerProductModel(CommonData data, ResizeWindowUnity resizeWindowUnity) : base(data, resizeWindowUnity)
        {
        }

        public override void Init(Product product)
        {
            #region 远程插件响应处理。

            // A product without a RemoteEvent gets a new one, so the handler assignments below
            // always have a target.
            if (product.RemoteEvent == null)
            {
                product.RemoteEvent = new RemoteEvent();
            }

            // These are plain assignments, so calling Init again replaces the handlers instead of
            // adding more.
            product.RemoteEvent.ConfigurationChanged = this.RemotePlugin_ConfigurationChanged;
            product.RemoteEvent.PluginIsBusy = this.RemotePlugin_PluginIsBusy;
            product.RemoteEvent.PluginIsReady = this.RemotePlugin_PluginIsReady;
            product.RemoteEvent.SwitchedToAdvancedView = this.RemotePlugin_SwitchedToAdvancedView;
            product.RemoteEvent.SwitchedToBasicView = this.RemotePlugin_SwitchedToBasicView;

            #endregion

            IsExpanded = true;

            this.ProductName = product.ProductName;
            this.ProductGUID = product.UniqueGuid;
            this.ProductType = product.ProductType;
            this.ProductVersion = product.ProductVersion;

            if (product.Plugin != null)
            {
                this.Plugin = product.Plugin;
                this.PluginPanel = product.Plugin.View;
                // The view can be null until CreateView runs; if creation throws, the error is
                // logged and PluginPanel stays null instead of Init failing.
                if (this.PluginPanel == null)
                {
                    try
                    {
                        product.Plugin.CreateView();
                        this.PluginPanel = product.Plugin.View;
                    }
                    catch (Exception ex)
                    {
                        Unity.Logger.Error("TruckManager.log", " CreateView error", ex);
                    }
                }
            }

            // Runs after the fields above are set.
            base.Init(product);
        }
    }
}
