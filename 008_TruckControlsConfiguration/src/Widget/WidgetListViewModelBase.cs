namespace Truck.Controls.Configuration.Widget
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;

    /// <summary>
    /// Widget列表ViewModelBase
    /// </summary>
    public abstract class WidgetListViewModelBase : ViewModelBase, IDisposable
    {
        #region 字段

        /// <summary>
        /// 关联菜单启用状态
        /// </summary>
        private bool _associateMenuEdable;

        /// <summary>
        /// 关联菜单提示信息
        /// </summary>
        private string _associateMenuTooltip;

        /// <summary>
        /// 是否显示关联菜单
        /// </summary>
        private Visibility _isViewAssociate;

        /// <summary>
        /// 关联命令
        /// </summary>
        private ICommand _associateCommand;

        /// <summary>
        /// 当前选中的数据
        /// </summary>
        private WidgetViewModelBase _selectedItem;

        /// <summary>
        /// 数据集合
        /// </summary>
        private ObservableCollection<WidgetViewModelBase> _collection;

        /// <summary>
        /// 布局
        /// </summary>
        protected ResizeWindowUnity ResizeWindowUnity;

        #endregion 字段

        #region 构造函数

        /// <summary>
        /// The collection is created here, so CreateData works before any Collection is assigned.
        /// </summary>
        protected WidgetListViewModelBase(ResizeWindowUnity resizeWindowUnity)
        {
            this.ResizeWindowUnity = resizeWindowUnity;
            this.SelectChangedCommand = new RelayCommand<SelectionChangedEventArgs>(SelectedChanged);
            _collection = new ObservableCollection<WidgetViewModelBase>();
        }

        #endregion 构造函数

        #region 属性

        /// <summary>
        /// 是否显示关联菜单
        /// </summary>
        public Visibility IsViewAssociate
        {
            // Each setter raises PropertyChanged even when the value is unchanged.
            get
            {
                return _isViewAssociate;
            }
            set
            {
                _isViewAssociate = value;
                this.RaisePropertyChanged("IsViewAssociate");
            }
        }

        /// <summary>
        /// 关联菜单提示信息
        /// </summary>
        public string AssociateMenuTooltip
        {
            get
            {
                return _associateMenuTooltip;
            }
            set
            {
                _associateMenuTooltip = value;
                this.RaisePropertyChanged("AssociateMenuTooltip");
            }
        }

        /// <summary>
        /// 关联菜单启用状态
        /// </summary>
        public bool AssociateMenuEdable
        {
            get
            {
                return _associateMenuEdable;
            }
            set
            {
                _associateMenuEdable = value;
                this.RaisePropertyChanged("AssociateMenuEdable");
            }
        }

        /// <summary>
        /// 关联命令
        /// </summary>
        public ICommand AssociateCommand
        {
            get
            {
                return _associateCommand;
            }
            set
            {
                _associateCommand = value;
                this.RaisePropertyChanged("AssociateCommand");
            }
        }

        /// <summary>
        /// 选中的Widget改变后执行，用于通知更改界面选中的Tab项
        /// </summary>
        public Action<WidgetViewModelBase> SelectChangedAction { get; set; }

        /// <summary>
        /// 改变布局大小
        /// </summary>
        public Action<string> NotifyAction { get; set; }

        /// <summary>
        /// 控件分类
        /// </summary>
        public string ControlType { get; set; }

        /// <summary>
        /// 集合
        /// </summary>
        public ObservableCollection<WidgetViewModelBase> Collection
        {
            get
            {
                return _collection;
            }

            // Replacing the collection raises the change notice. Dispose then clears whichever
            // collection is current.
            set
            {
                _collection = value;
                this.RaisePropertyChanged("Collection");
            }
        }

        /// <summary>
        /// 改变选择状态命令
        /// </summary>
        public ICommand SelectChangedCommand { get; set; }

        /// <summary>
        /// 鼠标右键命令
        /// </summary>
        public ICommand PreviewMouseRightButtonDownCommand { get; set; }

        /// <summary>
        /// 当前选中的数据
        /// </summary>
        public WidgetViewModelBase SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                this.RaisePropertyChanged("SelectedItem");
            }
        }

        #endregion 属性

        #region 方法

        /// <summary>
        /// 改变选择状态时执行
        /// </summary>
        /// <param name="e">选中状态</param>
        public virtual void SelectedChanged(SelectionChangedEventArgs e)
        {
            // Events that only remove items are ignored, so deselecting never notifies.
            if (e.AddedItems.Count > 0)
            {
                if (this.NotifyAction != null)
                {
                    // The layout is notified with ControlType before the selected widget is passed
                    // on.
                    this.NotifyAction(this.ControlType);
                }


                if (this.SelectChangedAction != null)
                {
                    // Only the first added item is forwarded. Items that are not
                    // WidgetViewModelBase are skipped.
                    WidgetViewModelBase itemSource = e.AddedItems[0] as WidgetViewModelBase;
                    if (itemSource != null)
                    {
                        SelectChangedAction(itemSource);
                    }
                }
            }
        }

        /// <summary>
        /// 添加到集合
        /// </summary>
        public virtual void CreateData(WidgetViewModelBase widgetView)
        {
            this.Collection.Add(widgetView);
        }

        public virtual void Dispose()
        {
            // Clears the items but keeps the collection instance.
            _collection.Clear();
        }

        #endregion 方法
    }
}
