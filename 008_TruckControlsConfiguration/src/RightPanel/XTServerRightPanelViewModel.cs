using Lib.Base;
using System;
using Truck.Model.Configuration;
using System.Linq;
using Truck.Configuration.Plugin.Events;
using System.Windows.Threading;
using Truck.Unity;
using Truck.Controls.Common;
using System.Threading.Tasks;
namespace Truck.Controls.Configuration.RightPanel
{
    /// <summary>
    /// Right panel view model for an XT server. It builds one product model per shown product.
    /// </summary>
    public class XTServerRightPanelViewModel : RightPanelViewModelBase
    {
        public bool CanImportInfrastructure
        {
            get;
            set;
        }
        public XTServerRightPanelViewModel(CommonData dataInfo, Dispatcher dispatcher,ResizeWindowUnity resizeWindowUnity)
            : base(dataInfo, dispatcher, resizeWindowUnity)
        {
        }

        public override void InitData(CommonData dataInfo)
        {
            try
            {
                if (dataInfo == null)
                {
                    // Null data is ignored and leaves the current state untouched.
                    return;
                }
                this.CommonData = dataInfo;
                // With no host NICs, the data is stored but no products are built.
                if (dataInfo.HostNicDtos.Count<=0)
                {
                    return;
                }
                this.InitRight();
                this.InitProduct();
                base.InitData(dataInfo);
            }
            catch (Exception ex)
            {
              
                Logger.Error("TruckManager.log", "Init data error", ex);
            }
        }

        public override void InitProduct()
        {
            this.Products.Clear();

            foreach (var item in this.CommonData.Products)
            {
                // Offline devices only show products whose plugin is already loaded.
                if (this.CommonData.IsOnline || item.Plugin != null)
                {
                    XTProductModel xtProductPanelViewModel = new XTProductModel(this.CommonData, this.ResizeWindowUnity);

                    xtProductPanelViewModel.Message += new System.EventHandler<MessageArgs>(this.GotMessage);
                    xtProductPanelViewModel.ClearMessages += ClearMessages;
                    xtProductPanelViewModel.Init(item);
                    // Parent and Dispatcher are set after Init. The view-switch handlers hooked in
                    // Init use both when they run.
                    xtProductPanelViewModel.Parent = this;
                    xtProductPanelViewModel.Dispatcher = Dispatcher;
                    xtProductPanelViewModel.UpdateIcon = new System.EventHandler<bool>(UpdateIconHandler);
                    xtProductPanelViewModel.NodifyCanPastAction = (b) =>
                    {
                        this.CanPaste = b;
                    };
                    xtProductPanelViewModel.BusyAndReadyAction = new System.Action<string, bool>(BusyAndReadyAction);
                    this.Products.Add(xtProductPanelViewModel);
                }
            }
            // The base product setup and the callback run on a background task, after Products is
            // filled. The callback gets a null sender.
            Task.Factory.StartNew(() =>
            {
                base.InitProduct();
                CallBackEventHandler(null, this.CommonData);
            });
        }
    }
}
