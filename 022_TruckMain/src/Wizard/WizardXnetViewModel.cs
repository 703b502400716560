/*
 * Backs a wizard page where devices are sorted into named X-net groups, shown as one left list
 * plus one right list per group, with drag and drop between them. Adding stops at three groups.
 * The view's initialized commands hand in each ListBox. Once the left list and at least one right
 * list are known, Reg links the left list to every group's list in both directions, and RegEach
 * lets groups accept drops from each other. Deleting a group unhooks its list through UnReg.
 * GetData prunes selections whose device is no longer selected and writes the non-empty groups
 * into WizardData.XnetList, while Dispose removes the drag registrations and clears the
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Lib.Drag;
using Microsoft.Practices.ObjectBuilder2;
using Truck.Main.Wizard.Pages;
using Truck.Model.Configuration;
using Truck.Model.Configuration.Wizard;
using DeviceType = Truck.Model.Configuration.DeviceType;
using XnetModel = Truck.Main.Wizard.Pages.WizardXnetModel;

namespace Truck.Main.Wizard
{
    public partial class WizardXnetViewModel : WizardViewModelBase
    {
        /// <summary>
        /// X-net删除命令
        /// </summary>
        public ICommand DeleteCommand { get; set; }
        /// <summary>
        /// x-net新增命令
        /// </summary>
        public ICommand AddCommand { get; set; }
        /// <summary>
        /// 右边区域初始化加载命令
        /// </summary>
        public ICommand InitializedRightCommand { get; set; }
        /// <summary>
        /// 左边区域初始化加载命令
        /// </summary>
        public ICommand InitializedLeftCommand { get; set; }
        /// <summary>
        /// x-net命名控件删除命令
        /// </summary>
        public ICommand DeleteControlCommand { get; set; }

        /// <summary>
        /// Hidden rather than Collapsed, so the add button keeps its layout space while three
        /// groups exist.
        /// </summary>
        private Visibility _addBtVisibility;
        /// <summary>
        /// 新增按钮显示状态
        /// </summary>
        public Visibility AddBtVisibility
        {
            get { return _addBtVisibility; }
            set
            {
                _addBtVisibility = value;
                RaisePropertyChanged("AddBtVisibility");
            }
        }

        /// <summary>
        /// x-net集合
        /// </summary>
        private ObservableCollection<UserControl> _xnetControls = new ObservableCollection<UserControl>();
        /// <summary>
        /// x-net集合
        /// </summary>
        private ObservableCollection<XnetModel> _controlTemplates = new ObservableCollection<XnetModel>();
        /// <summary>
        /// 拖拽模型
        /// </summary>
        private DragDropModel DragDropModel { get; set; }

        #region 构造
        /// <summary>
        /// Commands are built only here, and Dispose sets them to null, so a disposed instance
        /// cannot be reused.
        /// </summary>
        public WizardXnetViewModel()
        {
            InitCommand();
        }
        #endregion

        #region 初始加载方法
        private void InitCommand()
        {
            #region 执行命令
            //删除控件命令
            DeleteControlCommand = new RelayCommand<UserControl>(Delete);
            //删除按钮命令
            DeleteCommand = new RelayCommand<XnetModel>(obj =>
            {
                Delete(obj);
                // UnReg finds this group's lists only where a right ListBox's Tag is this same
                // model object.
                UnReg(obj);
                // Recomputed after removal: dropping from three groups to two shows the add button
                // again.
                AddBtVisibility = ControlTemplates.Count >= 3 ? Visibility.Hidden : Visibility.Visible;
            });

            //动态新增对象命令
            AddCommand = new RelayCommand(() =>
            {
                // At three groups the command does nothing, even if the button is somehow still
                // visible.
                if (ControlTemplates.Count >= 3) return;
                // The naming dialog is owned by the edit window in edit mode and by the normal
                // wizard window otherwise. A null or empty result cancels the add.
                var text = new XnetAdd() { Owner = WizardNum == Model.Configuration.Wizard.WizardNum.Edit ? MainActions.Instance.WizardEditWindow : MainActions.Instance.WizardWindow }.Showx();
                if (string.IsNullOrEmpty(text)) return;
                ControlTemplates.Add(new XnetModel()
                {
                    XnetName = text
                });
                // Example: going from two groups to three hides the button, while going from one
                // to two leaves it visible.
                AddBtVisibility = ControlTemplates.Count >= 3 ? Visibility.Hidden : Visibility.Visible;
            });

            //右侧初始化
            if (InitializedRightCommand == null)
            {
                InitializedRightCommand = new RelayCommand<ListBox>(obj =>
                {
                    // Created lazily by whichever initialized command fires first, since the left
                    // and right lists may load in either order.
                    if (DragDropModel == null) DragDropModel = new DragDropModel();
                    //禁止重复添加
                    var rightListBox = obj;
                    // Keeps one DragDropRight entry per ListBox if the same list raises its
                    // initialized command again. The GUID key makes each entry's provider data
                    // name unique.
                    if (DragDropModel.DragDropRights.Any(item => Equals(item.RightListBox, rightListBox))) return;
                    DragDropModel.DragDropRights.Add(new DragDropRight()
                    {
                        RightListBox = obj,
                        KeyName = Guid.NewGuid().ToString()
                    });
                    //向右移动
                    Reg();
                    //右边移动到左边
                    RegEach();
                });
            }
            //左侧初始化
            if (InitializedLeftCommand == null)
            {
                InitializedLeftCommand = new RelayCommand<ListBox>(obj =>
                {
                    if (DragDropModel == null) DragDropModel = new DragDropModel();
                    // Setting a new left list does not register it, because IsLeftReg stays true
                    // once Reg has registered the first one.
                    DragDropModel.LeftListBox = obj;
                    Reg();
                    RegEach();
                });
            }
            #endregion
        }
        #endregion

        #region 拖拽相关逻辑
        /// <summary>
        /// Guarded by the IsLeftReg and IsRightReg flags, so repeated calls only wire lists added
        /// since the last call.
        /// </summary>
        private void Reg()
        {
            // Nothing is registered until the left list and at least one right list exist. Both
            // initialized commands call this, so either may run first.
            if (DragDropModel.DragDropRights.Count <= 0 || DragDropModel.LeftListBox == null) return;
            if (!DragDropModel.IsLeftReg)
            {
                // The left list is a single provider under the shared name "dataLeft". Every
                // group's consumer listens for that name, so items from the left can be dropped on
                // any group.
                var dpLeft = new DataProviderBase<ListBox, ListBoxItem>("dataLeft");
                DragDropLib.Reg(DragDropModel.LeftListBox, null, dpLeft);
                DragDropModel.IsLeftReg = true;
                DragDropModel.DpLeftProvider = dpLeft;
            }

            foreach (var item in DragDropModel.DragDropRights)
            {
                if (!item.IsLeftReg)
                {
                    // Drops from the left onto this group are handled by dcRight_Droped.
                    var dcRight = new DataConsumerBase<ListBoxItem>("dataLeft");
                    dcRight.Droped += dcRight_Droped;
                    DragDropLib.Reg(item.RightListBox, dcRight);
                    item.DcRightConsumer = dcRight;
                    item.IsLeftReg = true;
                }

                if (!item.IsRightReg)
                {
                    // Each group's list provides under its own "dataRight" plus GUID name, with
                    // btnDel passed in exceptNames. The matching consumer goes on the left list,
                    // so items dragged out of a group land back on the left through dcLeft_Droped.
                    var dpRight = new DataProviderBase<ListBox, ListBoxItem>("dataRight" + item.KeyName, exceptNames: new List<string> { "btnDel" });
                    DragDropLib.Reg(item.RightListBox, null, dpRight);
                    item.DpRightProvider = dpRight;
                    var dcLeft = new DataConsumerBase<ListBoxItem>("dataRight" + item.KeyName);
                    dcLeft.Droped += dcLeft_Droped;
                    DragDropLib.Reg(DragDropModel.LeftListBox, dcLeft);
                    item.IsRightReg = true;
                    item.DcLeftConsumer = dcLeft;
                }
            }
        }
        /// <summary>
        /// Lets groups trade items by registering every other group's left-side consumer on each
        /// group's list, so an item dragged from group B can drop on group A and reaches
        /// dcLeft_Droped. With two groups this makes 2 registrations, and with three it makes 6.
        /// </summary>
        private void RegEach()
        {
            if (DragDropModel.DragDropRights.Count < 2) return;
            foreach (var dragDropRight in DragDropModel.DragDropRights)
            {
                foreach (var dropRight in DragDropModel.DragDropRights.Where(dropRight => !Equals(dragDropRight, dropRight)))
                {
                    DragDropLib.Reg(dragDropRight.RightListBox, dropRight.DcLeftConsumer);
                }
            }
        }
        /// <summary>
        /// Unhooks both directions for every right list whose Tag equals the removed group, then
        /// drops those entries from DragDropRights.
        /// </summary>
        private void UnReg(XnetModel obj)
        {
            if (DragDropModel.DragDropRights.Count <= 0) return;

            //拖拽集合
            var drags = new List<DragDropRight>();

            foreach (var item in DragDropModel.DragDropRights)
            {
                //向右拖拽取消关联
                if (item.IsLeftReg && Equals(item.RightListBox.Tag, obj))
                {
                    item.DcRightConsumer.Droped -= dcRight_Droped;
                    DragDropLib.UnReg(item.RightListBox, item.DcRightConsumer);
                }

                if (item.IsRightReg && Equals(item.RightListBox.Tag, obj))
                {
                    //向左拖拽取消关联
                    DragDropLib.UnReg(item.RightListBox, item.DpRightProvider);
                    item.DcLeftConsumer.Droped -= dcLeft_Droped;
                    DragDropLib.UnReg(DragDropModel.LeftListBox, item.DcLeftConsumer);
                }

                //向相移动删除数据
                if (Equals(item.RightListBox.Tag, obj))
                {
                    drags.Add(item);
                }
            }
            // Entries are removed only after the loop, because removing them inside it would
            // change the collection while it is being enumerated.
            foreach (var item in drags)
            {
                DragDropModel.DragDropRights.Remove(item);
            }
            drags.Clear();
        }
        #endregion

        #region 属性
        /// <summary>
        /// x-net集合
        /// </summary>
        public ObservableCollection<UserControl> XnetControls
        {
            get { return _xnetControls; }
            set
            {
                _xnetControls = value;
                RaisePropertyChanged("XnetControls");
            }
        }

        /// <summary>
        /// x-net集合
        /// </summary>
        public ObservableCollection<XnetModel> ControlTemplates
        {
            get { return _controlTemplates; }
            set { _controlTemplates = value; }
        }

        #endregion

        #region 删除
        /// <summary>
        /// Removes each selected control whose CommonData DeviceGuid is no longer in
        /// WizardData.DeviceSelectList. Example: if groups hold devices A and B and only A is still
        /// selected, B is removed. ToList materialises the matches before the loop edits the
        /// collections.
        /// </summary>
        private void Delete()
        {
            var selectControls = ControlTemplates.SelectMany(controlTemplate => controlTemplate.SelectControls, (controlTemplate, selectControl) => new { controlTemplate, selectControl }).Where(a => !WizardData.DeviceSelectList.Any(item => ((CommonData)a.selectControl.Tag).DeviceGuid.Equals(item.DeviceGuid))).Select(a => a.selectControl).ToList();

            foreach (var selectControl in selectControls)
            {
                var obj = selectControl;
                // The control is removed from every group, not only from the one it was found in.
                ControlTemplates.ForEach(item => item.SelectControls.Remove(obj));
            }

            selectControls.Clear();
        }

        /// <summary>
        /// 数据校验
        /// </summary>
        private bool CheckData(CommonData dataInfo)
        {
            // True when the device's GUID is already on the left list or in any group. Every Tag
            // involved must be CommonData, or the cast throws.
            return XnetControls.Any(item => ((CommonData)item.Tag).DeviceGuid.Equals(dataInfo.DeviceGuid)) || ControlTemplates.Any(controlTemplate => controlTemplate.SelectControls.Any(item => ((CommonData)item.Tag).DeviceGuid.Equals(dataInfo.DeviceGuid)));
        }

        #endregion

        #region 引导接口实现
        /// <summary>
        /// 初始化数据
        /// </summary>
        public override void InitData()
        {
            SetData();
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        public override void GetData()
        {
            // The output list is rebuilt from scratch each time, after Delete has pruned stale
            // devices.
            WizardData.XnetList.Clear();
            Delete();
            foreach (var xnetModel in ControlTemplates)
            {
                var item = new Truck.Model.Configuration.Wizard.XnetModel
                {
                    XnetName = xnetModel.XnetName,
                    XnetNumber = xnetModel.XnetNumber
                };
                foreach (var userControl in xnetModel.SelectControls)
                {
                    // 'as' yields null for a Tag that is not CommonData, and that null is added as
                    // it is.
                    item.XnetList.Add(userControl.Tag as CommonData);
                }
                // Groups with no devices are left out of the wizard's X-net list.
                if (item.XnetList.Count > 0)
                    WizardData.XnetList.Add(item);
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            // If no right list was ever registered (or the page was never shown), nothing is
            // unhooked, and the collections and references below are left as they are.
            if (DragDropModel == null || DragDropModel.DragDropRights.Count <= 0) return;
            // The left provider exists only if Reg set IsLeftReg.
            if (DragDropModel.IsLeftReg)
            {
                DragDropLib.UnReg(DragDropModel.LeftListBox, DragDropModel.DpLeftProvider);
            }
            foreach (var item in DragDropModel.DragDropRights)
            {
                if (item.IsLeftReg)
                {
                    item.DcRightConsumer.Droped -= dcRight_Droped;
                    DragDropLib.UnReg(item.RightListBox, item.DcRightConsumer);
                }
            }
            foreach (var item in DragDropModel.DragDropRights)
            {
                // Removes the group's own provider and the consumer it placed on the left list.
                if (item.IsRightReg)
                {
                    DragDropLib.UnReg(item.RightListBox, item.DpRightProvider);
                    item.DcLeftConsumer.Droped -= dcLeft_Droped;
                    DragDropLib.UnReg(DragDropModel.LeftListBox, item.DcLeftConsumer);
                }
            }

            DragDropModel.DragDropRights.Clear();
            XnetControls.Clear();
            ControlTemplates.Clear();

            // After this the commands and wizard data are gone, and nothing recreates them, since
            // InitCommand runs only in the constructor.
            WizardData = null;
            DeleteCommand = null;
            AddCommand = null;
            InitializedRightCommand = null;
            InitializedLeftCommand = null;
            DeleteControlCommand = null;
        }
        #endregion
    }
}
