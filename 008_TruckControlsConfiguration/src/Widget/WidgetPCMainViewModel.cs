/*
 * Builds the bindable state of a widget that lists installed products (name, icon, version, busy
 * flag) and shows up to two network cards. SetData rebuilds the product list from
 * WidgetData.Products. It asks each product's remote plugin for its icon and version, and falls
 * back to stored values when there is no plugin or a call fails. SetCards picks the cards, and
 * InitViewPanel builds and caches the right-hand panel. Busy signals from that panel come back
 * through rightPanel_NotifyBusy. Copy records the copied product type in SaveConfigUnity, and
 * paste reads it back against RightPanelViewModel, which InitViewPanel assigns here.
 */
using Microsoft.Practices.ObjectBuilder2;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Lib.Base;
using Lib.Drag;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Truck.Controls.Configuration.Controls;
using Truck.Controls.Configuration.PopWindow;
using Truck.Controls.Configuration.RightPanel;
using Truck.Model.Configuration;
using Truck.Configuration.IPlugin;
using Truck.Controls.Common;
using Truck.Themes;
namespace Truck.Controls.Configuration.Widget
{
    /// <summary>
    /// One product row. Only IsBusy raises change notifications; the other properties are plain, so
    /// they must be filled before the row is added to a bound collection.
    /// </summary>
    public class CtSoftware : ViewModelBase
    {
        private bool _isBusy = false;
        public string Name { get; set; }

        public ImageSource ImageElement { get; set; }

        public string VersionNum { get; set; }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public string ProductGuid { get;  set; }
    }

    public class WidgetPCMainViewModel : WidgetViewModelBase
    {
        #region Prop

        private Card _card1;
        private Card _card2;

        private ObservableCollection<CtSoftware> _products = new ObservableCollection<CtSoftware>();

        public ObservableCollection<CtSoftware> Softwares
        {
            get
            {
                return _products;
            }

            set
            {
                _products = value;
                RaisePropertyChanged("Softwares");
            }
        }

        public Card Card1
        {
            get
            {
                return _card1;
            }

            set
            {
                _card1 = value;
                RaisePropertyChanged("Card1");
            }
        }

        public Card Card2
        {
            get
            {
                return _card2;
            }

            set
            {
                _card2 = value;
                RaisePropertyChanged("Card2");
            }
        }

        #endregion Prop

        public WidgetPCMainViewModel(ResizeWindowUnity resizeWindowUnity)
            : base(resizeWindowUnity)
        {
            AddEventHandler();
            InitCommand();
        }
        public override void SetData()
        {
            try
            {
                base.SetData();

                // Clearing first makes repeated SetData calls replace rows rather than append
                // them; when Products is null the list simply stays empty.
                Softwares.Clear();
                if (WidgetData.Products != null)
                    WidgetData.Products.ForEach(product =>
                    {
                        // ProductGuid is the key rightPanel_NotifyBusy compares with the sender's
                        // text to flag this row busy.
                        var software = new CtSoftware {  Name = product.ProductName, ProductGuid = product.UniqueGuid};
                        if (product.Plugin != null)
                        {
                            try
                            {
                                // Ensures the product folder under the icon path exists before the
                                // plugin is queried.
                                var path = System.IO.Path.Combine(Unity.FileUnity.IconPath, "product");
                                if (!System.IO.Directory.Exists(path))
                                {
                                    System.IO.Directory.CreateDirectory(path);
                                }
                                // A null image from the plugin's icon falls back to the
                                // unknown-product default.
                                software.ImageElement = ImageUnity.GetImage(product.Plugin.RemotePlugin.GetProductIcon()) ?? ImageUnity.GetDefaultProductImageForUnknown();

                                software.VersionNum = Truck.Unity.Extension.ToVersionNum(product.Plugin.RemotePlugin.GetProductVersion());
                            }
                            catch (Exception ex)
                            {
                                // If the icon call threw, no image is set yet, so the default is
                                // used; if only the version call threw, the plugin's icon stays.
                                // Either way the stored ProductVersion is used when it is
                                // non-empty.
                                if (software.ImageElement == null)
                                {
                                    software.ImageElement = ImageUnity.GetDefaultProductImageForUnknown();
                                }
                                if (!string.IsNullOrEmpty(product.ProductVersion)
                                    && software.ImageElement != null)
                                {
                                    software.VersionNum = product.ProductVersion;
                                }
                                Truck.Unity.Logger.Error("TruckManager.log", "get icon from plugin error", ex);
                            }

                        }
                        else
                        {
                            // Products without a plugin get the default image and, when present,
                            // the stored version string.
                            software.ImageElement = ImageUnity.GetDefaultProductImageForUnknown();
                            if (!string.IsNullOrEmpty(product.ProductVersion)
                                && software.ImageElement != null)
                            {
                                software.VersionNum = product.ProductVersion;
                            }
                        }

                        // Rows appear in the same order as WidgetData.Products.
                        Softwares.Add(software);
                    });

                UpdateWidgetStatus();
            }
            catch (Exception ex)
            {
                Truck.Unity.Logger.Error("TruckManager.log", "SetData error", ex);
            }
        }

        public override FrameworkElement InitViewPanel()
        {
            // The panel is built once per WidgetData and cached on it; later calls return the
            // cached panel without calling Register again.
            if (WidgetData.ViewPanel == null)
            {
                var rightPanle = new RightPanel.ComputerRightPanel(WidgetData, ResizeWindowUnity);

                RightPanelViewModel = rightPanle.DataContext as RightPanelViewModelBase;

                WidgetData.ViewPanel = rightPanle;

                Register();
            }
            return WidgetData.ViewPanel;
        }

        public override void rightPanel_NotifyBusy(object sender, bool e)
        {
            // Sets the busy flag on rows whose ProductGuid equals sender.ToString(); a null sender
            // matches no row.
            foreach (var item in Softwares.Where(ctSoftware => sender != null && ctSoftware.ProductGuid.Equals(sender.ToString())))
            {
                item.IsBusy = e;
            }

            // The widget-level IsBusy becomes true only when e is true and no row is busy after
            // the update. For example, a sender matching a row with e true leaves that row busy
            // and sets IsBusy false. A sender matching no row with e true sets IsBusy true. A
            // false e always clears IsBusy.
            if (!Softwares.Any(item => item.IsBusy) && e)
            {
                IsBusy = true;
            }
            else
            {
                IsBusy = false;

            }
        }

        public override void SetCards()
        {
            base.SetCards();
            try
            {
                Cards.ForEach(
                                   item =>
                                   {
                                       if (item.IP.Equals("0.0.0.0"))
                                       {
                                           return;
                                       }
                                       if ((Card1 == null && WidgetData.SourceNicDto.MACAddress.Equals(item.mac)) || (Card1 != null && item.mac.Equals(Card1.mac)))
                                       {
                                           Card1 = item;
                                           return;
                                       }

                                       if ((Card2 == null) || (Card2 != null && Card2.mac.Equals(item.mac)))
                                       {
                                           Card2 = item;
                                           return;
                                       }

                                   });
            }
            catch (Exception ex)
            {
                Truck.Unity.Logger.Error("TruckManager.log", "SetCards error", ex);
            }
        }

        #region Command
        public ICommand AssociateCommand { get; set; }
        public ICommand CopyCommand { get; set; }
        public ICommand PasteCommand { get; set; }
        private void InitCommand()
        {
            AssociateCommand = new RelayCommand(() =>
            {
                try
                {
                    // The dialog is modal; once it closes, its view model's CommonData holds the
                    // chosen device, and null means nothing was chosen, so the widget is left
                    // untouched.
                    var view = new DiscoveryDevice(DeviceType.PC);
                    view.ShowDialog();
                    var vm = view.DataContext as DiscoveryDeviceViewModel;
                    var commonData = vm.CommonData;
                    if (commonData == null)
                        return;

                    // IsBusy is raised around Associate; an exception from Associate goes to the
                    // catch, which only logs.
                    IsBusy = true;

                    Associate(commonData);
                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    Truck.Unity.Logger.Error("TruckManager.log", "associate command error", ex);
                }

            });

            CopyCommand = new RelayCommand(() =>
            {
                // Each product is tried separately so one plugin failure does not stop the others.
                // When several products can copy, SaveConfigUnity ends up with the last one's
                // ProductType.
                WidgetData.Products.ForEach(item =>
                {
                    try
                    {
                        if (item.Plugin != null && item.Plugin.RemotePlugin.CanCopyPaste())
                        {
                            item.Plugin.RemotePlugin.CopyConfig();
                            SaveConfigUnity.CopyDeviceType = item.ProductType;
                            SaveConfigUnity.HadCopy = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Truck.Unity.Logger.Error("TruckManager.log", "copy command error", ex);
                        Unity.Configuration.Lib.ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, WidgetData, ex, "CopyConfig");
                    }
                });

            });

            PasteCommand = new RelayCommand(() =>
            {
                // Iterates the right panel's products, not WidgetData.Products. It opens one modal
                // CopyPaste dialog per product whose type equals the recorded CopyDeviceType;
                // while CopyDeviceType is null, no dialog opens.
                RightPanelViewModel.Products.ForEach(item =>
                {
                    try
                    {
                        if (item != null && item.Plugin != null && item.Plugin.RemotePlugin != null && item.Plugin.RemotePlugin.CanCopyPaste())
                        {
                            if (SaveConfigUnity.CopyDeviceType != null && SaveConfigUnity.CopyDeviceType.Equals(item.ProductType))
                            {
                                var pasteView = new CopyPaste(item);
                                pasteView.ShowDialog();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Truck.Unity.Logger.Error("TruckManager.log", "paste command error", ex);
                        Unity.Configuration.Lib.ExceptionMessageUnity.DealWithPluginExceptionAction(Dispatcher, WidgetData, ex, "PasteConfig");
                    }
                });

            });
        }
        #endregion

        public override void Dispose()
        {

            // Cards and Softwares are emptied before the base class disposes.
            Cards.Clear();
            Softwares.Clear();

            base.Dispose();
        }
    }
}
