/*
 * Tile for a PC device that shows its name, IP and one icon per installed product. The constructor
 * creates the view model with the control's Dispatcher and registers it as both the "Data"
 * resource and the DataContext before InitializeComponent, so markup that looks up "Data" finds it
 * while loading. SetData fills the shared fields through the base, then rebuilds the icon list.
 * Plugin products ask their remote plugin for an icon, and other products load one by type and
 * version. A failure on one product is logged and reported without stopping the remaining
 * products.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using Truck.Themes;
using Truck.Unity;
using Truck.Unity.Configuration.Lib;
using System.Windows.Threading;
using Truck.Model.Configuration;
using Lib.Base;

namespace Truck.Controls.Common.Widget
{
    /// <summary>
    /// WidgetPCDevice.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetPCDevice : UserControl
    {
        public WidgetPCDevice()
        {
            WidgetPCDeviceViewModel viewModel = new WidgetPCDeviceViewModel(Dispatcher);
            // ResourceDictionary.Add throws on a duplicate key, so this runs only once per
            // control.
            this.Resources.Add("Data", viewModel);
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
    public class WidgetPCDeviceModel
    {
        public static string Image01 = @"..\images\xt3_6u_64.png";
        public static string Image02 = @"..\images\xt3_6u_64.png";
        public static string Image03 = @"..\images\xt3_6u_64.png";

    }

    public class WidgetPCDeviceViewModel : WidgetViewModelBase
    {
        private ObservableCollection<ImageSource> _images;
        public ObservableCollection<ImageSource> Images
        {
            get
            {
                return _images;
            }

            set
            {
                _images = value;
            }
        }
        public WidgetPCDeviceViewModel(Dispatcher dispatcher) : base(dispatcher)
        {
            _images = new ObservableCollection<ImageSource>();


        }

        public override void SetData(CommonData computer)
        {
            base.SetData(computer);
            // ModifyData, when present, takes precedence over the record itself for the name and
            // the NIC.
            DeviceName = (computer.ModifyData ?? computer).HostName;
            // Without a SourceNicDto, DeviceIP keeps its previous value, which starts as "".
            if ((computer.ModifyData ?? computer).SourceNicDto != null)
            {
                DeviceIP = (computer.ModifyData ?? computer).SourceNicDto.IPAddress;
            }

            // The collection is refilled in place rather than replaced, so repeated SetData calls
            // don't stack icons and bound views get the collection's own change events.
            Images.Clear();

            // Products is read from the original record, not from ModifyData.
            computer.Products.ForEach(product =>
            {
                if (product.Plugin != null)
                {
                    try
                    {
                        // The product folder under FileUnity.IconPath is created on demand. A
                        // failure here lands in the same catch as the icon fetch.
                        string path = Path.Combine(FileUnity.IconPath, "product");
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        Images.Add(ImageUnity.GetImage(product.Plugin.RemotePlugin.GetProductIcon()));
                    }
                    catch (Exception e)
                    {
                        Logger.Error("TruckManager.log", "get icon error", e);
                        // The Dispatcher and the record go with the exception, so the plugin error
                        // can be handled on the UI side for this device.
                        ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, computer, e, "GetProductIcon");
                    }

                }
                else
                {
                    var icon = ImageUnity.LoadIconByProduct(product.ProductType, product.ProductVersion);
                    // A missing icon falls back to the unknown-product image, so each non-plugin
                    // product adds exactly one image.
                    Images.Add(icon ?? ImageUnity.GetDefaultProductImageForUnknown());

                }
            });
        }

        /// <summary>
        /// Empties the icon list. The base Dispose has no work of its own to call.
        /// </summary>
        public override void Dispose()
        {
            _images.Clear();
        }
    }
}
