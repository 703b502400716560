using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;

namespace Truck.Controls.Configuration.Widget
{
    /// <summary>
    /// WidgetXTListMain是视图模型。
    /// </summary>
    public class WidgetXTListMainViewModel : WidgetListViewModelBase
    {
        /// <summary>
        /// Menu state mirrored from the selected XT widget, so the list's context menu acts on that
        /// widget.
        /// </summary>
        private ICommand _copyCommand;
        private ICommand _pasteCommand;
        private bool _canPaste;
        private Visibility _isViewCopyPaste;
        private Visibility _isViewRightMenu;

        /// <summary>
        /// 是否显示右键菜单
        /// </summary>
        public Visibility IsViewRightMenu
        {
            get
            {
                return _isViewRightMenu;
            }
            set
            {
                _isViewRightMenu = value;
                this.RaisePropertyChanged("IsViewRightMenu");
            }
        }

        /// <summary>
        /// 是否显示复制粘贴菜单
        /// </summary>
        public Visibility IsViewCopyPaste
        {
            get
            {
                return _isViewCopyPaste;
            }
            set
            {
                _isViewCopyPaste = value;
                this.RaisePropertyChanged("IsViewCopyPaste");
            }
        }

        /// <summary>
        /// 粘贴启用状态
        /// </summary>
        public bool CanPaste
        {
            get
            {
                return _canPaste;
            }
            set
            {
                _canPaste = value;
                this.RaisePropertyChanged("CanPaste");
            }
        }

        /// <summary>
        /// 粘贴命令
        /// </summary>
        public ICommand PasteCommand
        {
            get
            {
                return _pasteCommand;
            }
            set
            {
                _pasteCommand = value;
                this.RaisePropertyChanged("PasteCommand");
            }
        }

        /// <summary>
        /// 复制命令
        /// </summary>
        public ICommand CopyCommand
        {
            get
            {
                return _copyCommand;
            }
            set
            {
                _copyCommand = value;
                this.RaisePropertyChanged("CopyCommand");
            }
        }

        public WidgetXTListMainViewModel(ResizeWindowUnity resizeWindowUnity)
            : base(resizeWindowUnity)
        {
        }

        /// <summary>
        /// 改变选择状态时执行
        /// </summary>
        /// <param name="e">选中状态</param>
        public override void SelectedChanged(SelectionChangedEventArgs e)
        {
            // Returns early when nothing was added, so no notification and no menu copy happen.
            if (e.AddedItems.Count <= 0)
            {
                return;
            }
            base.SelectedChanged(e);
            // Copies the right-click, associate and copy/paste menu state from the selected XT
            // widget. Other item types leave it as it was.
            WidgetXTMainViewModel model = e.AddedItems[0] as WidgetXTMainViewModel;
            if (model != null)
            {
                this.IsViewRightMenu = model.IsViewRightMenu;
                this.IsViewAssociate = model.IsViewAssociate;
                this.AssociateMenuTooltip = model.AssociateMenuTooltip;
                this.AssociateCommand = model.AssociateCommand;
                this.AssociateMenuEdable = model.AssociateMenuEdable;
                this.IsViewCopyPaste = model.IsViewCopyPaste;
                this.CanPaste = model.CanPaste;
                this.PasteCommand = model.PasteCommand;
                this.CopyCommand = model.CopyCommand;
            }
        }
    }
}
