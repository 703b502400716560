namespace Truck.Controls.Configuration.RightPanel
{
    using System;
    using Lib.Base;
    using Truck.Model.Configuration;
    using Truck.Unity;
    using Truck.Configuration.Plugin.Events;

    /// <summary>
    /// Product view model for one device plugin. It sizes the plugin panel at 23 per input or
    /// output channel and switches the parent between basic and advanced widths.
    /// </summary>
    public class XTProductModel : ProductModelBase
    {
        /// <summary>
        /// Panel height with the channel rows taken out. It stays 0 until the first measured pass,
        /// and later resizes add the rows back onto it.
        /// </summary>
        private double Height;
        private readonly object _lockObject = new object();
        /// <summary>
        /// Last channel counts applied. ReLoadSize sizes against these, starting from one input and
        /// one output.
        /// </summary>
        private int channelinput = 1;
        private int channeloutput = 1;

        #region 构造函数

        public XTProductModel(CommonData data, ResizeWindowUnity resizeWindowUnity)
            : base(data, resizeWindowUnity)
        {
        }

        #endregion

        #region 方法

        public override void Init(Product product)
        {
            // The handlers are assigned, not added, so any handlers set earlier on this product
            // are replaced.
            if (product.RemoteEvent == null)
            {
                product.RemoteEvent = new Truck.Configuration.IPlugin.RemoteEvent();
            }

            product.RemoteEvent.ConfigurationChanged = RemotePlugin_ConfigurationChanged;
            product.RemoteEvent.PluginIsBusy = RemotePlugin_PluginIsBusy;
            product.RemoteEvent.PluginIsReady = RemotePlugin_PluginIsReady;
            product.RemoteEvent.SwitchedToAdvancedView = RemotePlugin_SwitchedToAdvancedView;
            product.RemoteEvent.SwitchedToBasicView = RemotePlugin_SwitchedToBasicView;
            IsExpanded = true;
            ProductName = product.ProductName;
            ProductGUID = product.UniqueGuid;
            ProductType = product.ProductType;
            ProductVersion = product.ProductVersion;
            if (product.Plugin != null)
            {
                Plugin = product.Plugin;
                PluginPanel = product.Plugin.View;
                if (PluginPanel == null)
                {
                    // A failed CreateView is logged and swallowed. PluginPanel then stays null and
                    // no Loaded resize is hooked.
                    try
                    {
                        product.Plugin.CreateView();
                        PluginPanel = product.Plugin.View;
                    }
                    catch (Exception e)
                    {
                        Logger.Error("TruckManager.log", " CreateView error", e);
                    }
                }

                if (PluginPanel != null)
                {
                    PluginPanel.Loaded += PluginPanel_Loaded;
                }
            }

            // Runs last so the base sees the product fields and plugin panel already set.
            base.Init(product);
        }

        private void PluginPanel_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ReLoadSize();
        }

        private double GetHeight()
        {
            // A panel with no positive height gives 0, which ReLoadSize treats as not measured
            // yet.
            if (PluginPanel.Height <= 0)
            {
                return 0;
            }

            int tempInput;
            int tempOutput;
            try
            {
                tempInput = Plugin.RemotePlugin.GetParameterValue("/channels/inputs/count").ToInt32();
                tempOutput = Plugin.RemotePlugin.GetParameterValue("/channels/outputs/count").ToInt32();
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "GetParameterValue", ex);
                // On a failed read, no rows are subtracted, so the whole panel height becomes the
                // base.
                tempInput = 0;
                tempOutput = 0;
            }

            // Example: a height of 500 with 4 inputs and 4 outputs gives 500 - 8 * 23 = 316.
            var actualHeight = PluginPanel.Height - (tempInput + tempOutput) * 23;
            Logger.Info("PluginHeight.log",
                string.Format("HostName:{0} tempInput:{1} tempOutput:{2} tempHeight:{3}",
                    this.CommonData.HostName,
                    tempInput,
                    tempOutput,
                    actualHeight));
            return actualHeight;
        }

        /// <summary>
        /// 重新计算高度
        /// </summary>
        private void ReLoadSize()
        {
            // Once a base height exists, the size is rebuilt from it instead of from the rendered
            // size.
            if (Height > 0)
            {
                UpdatePluginSize();
            }
            else
            {
                int tempInput;
                int tempOutput;
                try
                {
                    tempInput = Plugin.RemotePlugin.GetParameterValue("/channels/inputs/count").ToInt32();
                    tempOutput = Plugin.RemotePlugin.GetParameterValue("/channels/outputs/count").ToInt32();
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "GetParameterValue", ex);
                    // Falls back to four channels each way when the counts cannot be read.
                    tempInput = 4;
                    tempOutput = 4;
                }

                // Adds or removes 23 per channel of change against the last applied counts.
                // Example: last 1/1 and now 4 in, 2 out gives 69 + 23 = 92.
                int tempHeight = 0;
                if (tempInput > channelinput)
                {
                    tempHeight += 23 * (tempInput - channelinput);
                }

                if (tempInput < channelinput)
                {
                    // Example: from 3 inputs down to 1 gives -23 * -2 = 46, and subtracting that
                    // shrinks by 46.
                    tempHeight -= -23 * (tempInput - channelinput);
                }

                if (tempOutput > channeloutput)
                {
                    tempHeight += 23 * (tempOutput - channeloutput);
                }

                if (tempOutput < channeloutput)
                {
                    tempHeight -= -23 * (tempOutput - channeloutput);
                }

                // Invoke blocks this thread until the UI thread has applied the height.
                Dispatcher.Invoke(() =>
                {
                    if (PluginPanel.RenderSize.Height > 0)
                    {
                        // The extra 46 is added on top of the channel delta. Example: rendered 300
                        // with a delta of 92 gives 438.
                        PluginPanel.Height = PluginPanel.RenderSize.Height + tempHeight + 46;
                    }

                    // Measured after the new height is set, so the base comes from the adjusted
                    // panel.
                    if (Height <= 0)
                        Height = GetHeight();
                    // The counts are stored only when the height actually changed, so the next
                    // delta still compares against the last applied counts.
                    if (tempHeight != 0)
                    {
                        channelinput = tempInput;
                        channeloutput = tempOutput;
                    }

                    Logger.Info("PluginHeight.log",
                        string.Format("HostName:{0} tempInput:{1} tempOutput:{2} Height:{3}",
                            this.CommonData.HostName,
                            tempInput,
                            tempOutput,
                            PluginPanel.Height));
                });
            }
        }

        public override void UpdatePluginSize()
        {
            // Does nothing until ReLoadSize has recorded a base height.
            if (Height <= 0)
            {
                return;
            }

            int tempInput;
            int tempOutput;
            try
            {
                tempInput = Plugin.RemotePlugin.GetParameterValue("/channels/inputs/count").ToInt32();
                tempOutput = Plugin.RemotePlugin.GetParameterValue("/channels/outputs/count").ToInt32();
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "GetParameterValue", ex);
                tempInput = tempOutput = 4;
            }
            Dispatcher.Invoke(() =>
            {
                // Example: a base of 316 with 2 inputs and 3 outputs gives 316 + 5 * 23 = 431.
                PluginPanel.Height = Height + (tempInput + tempOutput) * 23;
                Logger.Info("PluginHeight.log",
                    string.Format("HostName:{0} tempInput:{1} tempOutput:{2} tempHeight:{3}",
                        CommonData.HostName,
                        tempInput,
                        tempOutput,
                        PluginPanel.Height));
            });
        }

        public override void RemotePlugin_ConfigurationChanged(string sender)
        {
            base.RemotePlugin_ConfigurationChanged(sender);
            // Channel counts may change with the configuration, so the panel is resized after
            // every change.
            UpdatePluginSize();
        }

        public override void RemotePlugin_SwitchedToAdvancedView(string sender, SwitchedToAdvancedViewEventArgs e)
        {
            Truck.Unity.Extension.CheckBeginInvokeOnUI(
                this.Dispatcher,
                () =>
                {
                    lock (_lockObject)
                    {
                        // Together with the lock, this guard makes a repeated switch a no-op, so
                        // the saved basic width is never overwritten with the advanced one.
                        if (Parent.IsAdvanceMode)
                        {
                            return;
                        }

                        try
                        {
                            this.ResizeWindowUnity.UpdateWindowSize();
                            // The basic width is saved before it is replaced, so
                            // SwitchedToBasicView can restore it.
                            TempBasicGridLength = Parent.GridLength;
                            Parent.GridLength = new System.Windows.GridLength(ResizeWindowUnity.AdvanceLeftWidth);
                            // The shared layout width is only pushed when this device is the
                            // selected one.
                            if (ResizeWindowUnity.SelectedDeviceGuid.Equals(Parent.CommonData.DeviceGuid,
                                StringComparison.CurrentCultureIgnoreCase))
                            {
                                ResizeWindowUnity.SetWidth(Parent.GridLength);
                            }

                            // Set last, so a failure above leaves the mode unchanged and a later
                            // switch can try again.
                            Parent.IsAdvanceMode = true;
                        }
                        catch (Exception e)
                        {
                            Logger.Info("TruckManager.log", "SwitchedToAdvancedView error", e);
                        }
                    }
                });
        }

        public override void RemotePlugin_SwitchedToBasicView(string sender)
        {
            Truck.Unity.Extension.CheckBeginInvokeOnUI(
                this.Dispatcher,
                () =>
                {
                    lock (_lockObject)
                    {
                        // Without an earlier advanced switch there is no saved width to restore.
                        if (Parent.IsAdvanceMode == false)
                        {
                            return;
                        }

                        try
                        {
                            Parent.GridLength = TempBasicGridLength;
                            if (ResizeWindowUnity.SelectedDeviceGuid.Equals(Parent.CommonData.DeviceGuid,
                                StringComparison.CurrentCultureIgnoreCase))
                            {
                                ResizeWindowUnity.SetWidth(Parent.GridLength);
                            }

                            Parent.IsAdvanceMode = false;
                        }
                        catch (Exception e)
                        {
                            Logger.Info("TruckManager.log", "SwitchedToBasicView error", e);
                        }
                    }
                }
            );
        }
        #endregion
    }
}
