/*
 * Models used by the wizard pages. WizardDeviceModel and WizardXnetModel derive from MVVM Light's
 * ViewModelBase and raise PropertyChanged from selected setters so that bound views refresh.
 * DragDropModel and DragDropRight are plain holders that pair ListBoxes with drag-and-drop data
 * providers and consumers. The property-change names are passed as string literals, so each one
 * must match its property name exactly.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Truck.Model.Configuration;
using System.Windows;
using System.Windows.Controls;
using Lib.Drag;


namespace Truck.Main.Wizard.Pages
{
    /// <summary>
    /// 设备model
    /// </summary>
    public class WizardDeviceModel : ViewModelBase
    {
        private bool _isChecked;
        /// <summary>
        /// Backing fields for the two notifying properties; Data, DeviceGuid and DeviceType below
        /// are auto-properties that raise no change notification.
        /// </summary>
        private UserControl _viewControl;

        /// <summary>
        /// 设备视图容器
        /// </summary>
        public UserControl ViewControl
        {
            get { return _viewControl; }
            // Raises PropertyChanged on every assignment, even when the same control is assigned
            // again.
            set { _viewControl = value; RaisePropertyChanged("ViewControl"); }
        }

        /// <summary>
        /// 是否选择
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; RaisePropertyChanged("IsChecked"); }
        }

        /// <summary>
        /// 数据类
        /// </summary>
        public CommonData Data { get; set; }

        /// <summary>
        /// 设备GUID
        /// </summary>
        public string DeviceGuid { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
    }


    /// <summary>
    /// Xnet的viewmodel
    /// </summary>
    public class WizardXnetModel : ViewModelBase
    {
        private string _xnetName;
        /// <summary>
        /// Held as a short, so the number is limited to the range -32768 through 32767.
        /// </summary>
        private short _xnetNumber;
        /// <summary>
        /// Starts empty; adding or removing controls raises CollectionChanged, while assigning a
        /// new collection raises PropertyChanged instead.
        /// </summary>
        private ObservableCollection<UserControl> _selectControls = new ObservableCollection<UserControl>();

        public ObservableCollection<UserControl> SelectControls
        {
            get { return _selectControls; }
            set { _selectControls = value; RaisePropertyChanged("SelectControls"); }
        }

        public string XnetName
        {
            get { return _xnetName; }
            set { _xnetName = value; RaisePropertyChanged("XnetName"); }
        }

        public short XnetNumber
        {
            get { return _xnetNumber; }
            set
            {
                _xnetNumber = value; RaisePropertyChanged("XnetNumber");
            }
        }

    }

    /// <summary>
    /// 拖拉逻辑集
    /// </summary>
    public class DragDropModel
    {
        /// <summary>
        /// Set to an empty list so DragDropRights can be iterated without a null check unless null
        /// is assigned through the setter.
        /// </summary>
        private List<DragDropRight> _dragDropRights = new List<DragDropRight>();
        /// <summary>
        /// 左列表
        /// </summary>
        public ListBox LeftListBox { get; set; }

        /// <summary>
        /// 左消息提供器
        /// </summary>
        public DataProviderBase<ListBox, ListBoxItem> DpLeftProvider { get; set; }

        /// <summary>
        /// 右拖拉控件集
        /// </summary>
        public List<DragDropRight> DragDropRights
        {
            get { return _dragDropRights; }
            set { _dragDropRights = value; }
        }

        /// <summary>
        /// 左拖拉事件
        /// </summary>
        public bool IsLeftReg { get; set; }
    }

    /// <summary>
    /// Describes one drop target: a right ListBox with its own provider, two consumers and
    /// registration flags. KeyName is a free string, and no uniqueness is enforced here.
    /// </summary>
    public class DragDropRight
    {
        /// <summary>
        /// 右列表
        /// </summary>
        public ListBox RightListBox { get; set; }
        /// <summary>
        /// 右拖拉事件
        /// </summary>
        public bool IsRightReg { get; set; }

        /// <summary>
        /// 左拖拉事件
        /// </summary>
        public bool IsLeftReg { get; set; }

        /// <summary>
        /// 关键字
        /// </summary>
        public string KeyName { get; set; }

        /// <summary>
        /// 右消费器(左消息)
        /// </summary>
        public DataConsumerBase<ListBoxItem> DcRightConsumer { get; set; }

        /// <summary>
        /// 右消息提供器
        /// </summary>
        public DataProviderBase<ListBox, ListBoxItem> DpRightProvider { get; set; }

        /// <summary>
        /// 右消费器(右消息)
        /// </summary>
        public DataConsumerBase<ListBoxItem> DcLeftConsumer { get; set; }
    }
}
