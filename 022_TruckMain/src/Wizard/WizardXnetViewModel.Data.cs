using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lib.Drag;
using Truck.Controls.Common.Widget;
using Truck.Model.Configuration;
using DeviceType = Truck.Model.Configuration.DeviceType;
using XnetModel = Truck.Main.Wizard.Pages.WizardXnetModel;

namespace Truck.Main.Wizard
{
    public partial class WizardXnetViewModel
    {
        #region 拖拽结果
        /// <summary>
        /// 左边拖到某个x-net: the device moves into the x-net whose list it was dropped on.
        /// </summary>
        private void dcRight_Droped(object sender, ConsumerDropedEventArgs<ListBoxItem> e)
        {
            MoveTo(e.SourceObject, sender as ListBox);
        }

        /// <summary>
        /// 从x-net拖回左边, or on to another x-net's list.
        /// </summary>
        private void dcLeft_Droped(object sender, ConsumerDropedEventArgs<ListBoxItem> e)
        {
            MoveTo(e.SourceObject, sender as ListBox);
        }

        /// <summary>
        /// Takes the dragged device out of every list and adds it to the target: the left list or
        /// the x-net in the target list's Tag.
        /// </summary>
        private void MoveTo(ListBoxItem item, ListBox target)
        {
            var control = item == null ? null : item.Content as UserControl;
            if (control == null || target == null) return;
            XnetControls.Remove(control);
            ControlTemplates.ToList().ForEach(xnet => xnet.SelectControls.Remove(control));
            var targetXnet = target.Tag as XnetModel;
            if (targetXnet != null)
                targetXnet.SelectControls.Add(control);
            else
                XnetControls.Add(control);
        }
        #endregion

        #region 删除
        /// <summary>
        /// 删除x-net里的一个设备: it goes back to the left list.
        /// </summary>
        private void Delete(UserControl control)
        {
            if (control == null) return;
            ControlTemplates.ToList().ForEach(xnet => xnet.SelectControls.Remove(control));
            XnetControls.Add(control);
        }

        /// <summary>
        /// 删除x-net: its devices go back to the left list.
        /// </summary>
        private void Delete(XnetModel xnet)
        {
            if (xnet == null) return;
            foreach (var control in xnet.SelectControls.ToList())
            {
                xnet.SelectControls.Remove(control);
                XnetControls.Add(control);
            }
            ControlTemplates.Remove(xnet);
        }
        #endregion

        #region 数据
        /// <summary>
        /// Fills the page from WizardData: the saved x-nets once, then every selected XT that is in
        /// no list yet goes to the left list; devices deselected on the device page are dropped.
        /// </summary>
        private void SetData()
        {
            if (ControlTemplates.Count == 0)
            {
                foreach (var xnet in WizardData.XnetList)
                {
                    var model = new XnetModel { XnetName = xnet.XnetName, XnetNumber = xnet.XnetNumber };
                    foreach (var data in xnet.XnetList.Where(data => !CheckData(data)))
                    {
                        model.SelectControls.Add(CreateWidget(data));
                    }
                    ControlTemplates.Add(model);
                }
            }

            Delete();
            foreach (var control in XnetControls.Where(item => !WizardData.DeviceSelectList.Any(data => data.DeviceGuid.Equals(((CommonData)item.Tag).DeviceGuid))).ToList())
            {
                XnetControls.Remove(control);
            }

            foreach (var data in WizardData.DeviceSelectList.Where(data => data.CustomDeviceType == DeviceType.XT && !CheckData(data)))
            {
                XnetControls.Add(CreateWidget(data));
            }
            AddBtVisibility = ControlTemplates.Count >= 3 ? Visibility.Hidden : Visibility.Visible;
        }

        private static UserControl CreateWidget(CommonData data)
        {
            var widget = new WidgetXNETWizard { Tag = data };
            var viewModel = (WidgetViewModelBase)widget.DataContext;
            viewModel.ModelType = WidgetViewModelBase.DataModelType.Wizard;
            viewModel.SetData(data);
            return widget;
        }
        #endregion
    }
}
