using System;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Truck.Controls.Common;
using Truck.Controls.Validator;
using Truck.Model.Configuration;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Lib;

namespace Truck.Controls.Configuration.RightPanel
{
    public class TabletRightPanelViewModel : RightPanelViewModelBase
    {

        public TabletRightPanelViewModel(CommonData dataInfo, Dispatcher dispatcher, ResizeWindowUnity resizeWindowUnity)
            : base(dataInfo, dispatcher, resizeWindowUnity)
        {
        }

        public override void InitData(CommonData dataInfo)
        {
            try
            {
                if (dataInfo == null)
                {
                    return;
                }
                CommonData = dataInfo;
                // CommonData is kept even without host adapters, but then no products are built
                // and base.InitData never runs.
                if (dataInfo.HostNicDtos.Count <= 0)
                {
                    return;
                }
                InitRight();
                InitProduct();
                base.InitData(dataInfo);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed; callers never see the exception.
                Logger.Info("TruckManager.log", "Init data error", ex);
            }
        }

        public override void InitProduct()
        {
            // Cleared first so a repeated call does not duplicate entries.
            Products.Clear();
            foreach (var product in CommonData.Products)
            {
                // When offline, only products that have a plugin are listed.
                if (!(CommonData.IsOnline || product.Plugin != null)) continue;
                var productModel = new TabletProductModel(CommonData, ResizeWindowUnity);
                // Handlers are attached before Init so messages raised during Init reach this
                // panel.
                productModel.Message += GotMessage;
                productModel.ClearMessages += ClearMessages;
                productModel.Init(product);
                productModel.Parent = this;
                productModel.Dispatcher = Dispatcher;
                productModel.UpdateIcon = UpdateIconHandler;
                productModel.NodifyCanPastAction = b => { CanPaste = b; };
                productModel.BusyAndReadyAction = BusyAndReadyAction;
                Products.Add(productModel);
            }

            // Products is filled synchronously; the base loading finishes on a pool thread,
            // outside InitData's catch.
            Task.Factory.StartNew(() =>
            {
                base.InitProduct();
            });
        }
    }
}
