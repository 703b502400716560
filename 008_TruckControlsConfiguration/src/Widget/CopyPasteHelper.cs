using System;
using System.Windows.Threading;
using Truck.Controls.Configuration.PopWindow;
using Truck.Controls.Configuration.RightPanel;
using Truck.Model.Configuration;
using Truck.Unity;
using Truck.Unity.Configuration.Lib;

namespace Truck.Controls.Configuration.Widget
{
    /// <summary>
    /// Device copy and paste for the tiles: copy asks each copyable plugin of the device to copy
    /// its configuration; paste opens the paste dialog of each product of the copied type.
    /// </summary>
    public static class CopyPasteHelper
    {
        public static void Copy(Dispatcher dispatcher, CommonData data)
        {
            // Each product is tried on its own. A failing plugin is logged and reported, and the
            // others still copy.
            data.Products.ForEach(item =>
            {
                try
                {
                    if (item.Plugin != null && item.Plugin.RemotePlugin != null && item.Plugin.RemotePlugin.CanCopyPaste())
                    {
                        item.Plugin.RemotePlugin.CopyConfig();
                        // With several copyable products, the type of the last one copied is what
                        // paste matches against.
                        SaveConfigUnity.CopyDeviceType = item.ProductType;
                        SaveConfigUnity.HadCopy = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "copy command error", ex);
                    ExceptionMessageUnity.DealWithPluginExceptionAction(dispatcher, data, ex, "CopyConfig");
                }
            });
        }

        public static void Paste(Dispatcher dispatcher, CommonData data, RightPanelViewModelBase rightPanelViewModel)
        {
            foreach (var item in rightPanelViewModel.Products)
            {
                try
                {
                    // Only products of the copied type get a paste dialog. With nothing copied,
                    // CopyDeviceType is null and no dialog opens. Each matching product opens its
                    // own modal dialog in turn.
                    if (item != null && item.Plugin != null && item.Plugin.RemotePlugin != null && item.Plugin.RemotePlugin.CanCopyPaste()
                        && SaveConfigUnity.CopyDeviceType != null && SaveConfigUnity.CopyDeviceType.Equals(item.ProductType))
                    {
                        var pasteView = new CopyPaste(item);
                        pasteView.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "paste command error", ex);
                    ExceptionMessageUnity.DealWithPluginExceptionAction(dispatcher, data, ex, "PasteConfig");
                }
            }
        }
    }
}
