/*
 * Builds the bindable state of a widget that shows one product's version and a single card's IP
 * text. SetData reads the version from the first product's remote plugin, or from its stored
 * ProductVersion when there is no plugin, and then refreshes the widget status. SetCards keeps the
 * IP of the last card listed. InitViewPanel builds a TabletRightPanel once and caches it on
 * WidgetData, and the panel's busy signal is copied straight into IsBusy. Copy records the copied
 * product type in SaveConfigUnity, and paste reads it back for the products of
 * RightPanelViewModel, which InitViewPanel assigns here.
 */
using Microsoft.Practices.ObjectBuilder2;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows;
using System.Windows.Input;
using Truck.Controls.Configuration.Controls;
using Truck.Controls.Configuration.RightPanel;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Lib;
using Truck.Configuration.IPlugin;
using Truck.Controls.Common;
using Truck.Controls.Configuration.PopWindow;
namespace Truck.Controls.Configuration.Widget
{
    public class WidgetTBMainViewModel : WidgetViewModelBase
    {
        #region Prop

        private string _versionNum;
        /// <summary>
        /// Holds an IP string rather than a card object; SetCards writes it.
        /// </summary>
        private string _card;

        public string VersionNum
        {
            get
            {
                return _versionNum;
            }

            set
            {
                _versionNum = value;
                RaisePropertyChanged("VersionNum");
            }
        }

        public string Card
        {
            get
            {
                return _card;
            }

            set
            {
                _card = value;
                RaisePropertyChanged("Card");
            }
        }

        #endregion Prop

        public WidgetTBMainViewModel(ResizeWindowUnity resizeWindowUnity)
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

                try
                {
                    // Only Products[0] is considered. If it has a plugin, the plugin's version
                    // wins. Otherwise a non-empty stored version is used, and an empty one leaves
                    // VersionNum at its previous value. A null Products list throws here and is
                    // caught by the inner handler, so UpdateWidgetStatus still runs.
                    if (WidgetData.Products.Count > 0 && WidgetData.Products[0].Plugin != null)
                    {
                        VersionNum = Truck.Unity.Extension.ToVersionNum(WidgetData.Products[0].Plugin.RemotePlugin.GetProductVersion());
                    }
                    else if (WidgetData.Products.Count > 0)
                    {
                        string version = WidgetData.Products[0].ProductVersion;
                        if (!string.IsNullOrEmpty(version))
                        {
                            VersionNum = version;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Truck.Unity.Logger.Error("TruckManager.log", "get icon from plugin error", ex);
                }

                UpdateWidgetStatus();
            }
            catch (Exception ex)
            {
                Truck.Unity.Logger.Error("TruckManager.log", "SetData error", ex);
            }
        }

        public override FrameworkElement InitViewPanel()
        {
            // Built once per WidgetData and cached on it; later calls return the cached panel and
            // skip Register.
            if (WidgetData.ViewPanel == null)
            {
                var rightPanle = new RightPanel.TabletRightPanel(WidgetData, ResizeWindowUnity);

                RightPanelViewModel = rightPanle.DataContext as RightPanelViewModelBase;

                WidgetData.ViewPanel = rightPanle;

                Register();
            }
            return WidgetData.ViewPanel;
        }

        public override void rightPanel_NotifyBusy(object sender, bool e)
        {
            // The sender is ignored and the flag is copied directly, since this widget tracks no
            // per-product busy state.
            IsBusy = e;
        }

        public override void SetCards()
        {
            base.SetCards();

            Cards.ForEach(
                               item =>
                               {
                                   Card = item.IP;

                               });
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
                    // The device type for discovery comes from WidgetData rather than a fixed
                    // value; a null CommonData after the modal dialog means no device was chosen.
                    var view = new DiscoveryDevice(WidgetData.CustomDeviceType);
                    view.ShowDialog();
                    var vm = view.DataContext as DiscoveryDeviceViewModel;
                    var commonData = vm.CommonData;
                    if (commonData == null)
                        return;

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
                // Each product is tried separately so one failure does not stop the rest;
                // SaveConfigUnity keeps the type of the last product that copied.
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
                // Opens a modal CopyPaste dialog for every right-panel product whose type equals
                // the recorded CopyDeviceType.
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

            // Only Cards is cleared before base disposal, as this model keeps no product list of
            // its own.
            Cards.Clear();

            base.Dispose();
        }
    }
}
