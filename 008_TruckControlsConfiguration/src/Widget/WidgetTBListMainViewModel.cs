using System.Windows.Controls;

namespace Truck.Controls.Configuration.Widget
{
    /// <summary>
    /// WidgetTBListMain的视图模型。
    /// </summary>
    public class WidgetTBListMainViewModel : WidgetListViewModelBase
    {
        public WidgetTBListMainViewModel(ResizeWindowUnity resizeWindowUnity)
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
            // Copies the associate menu state from the selected TB widget. Other item types leave
            // the previous menu state as it was.
            WidgetTBMainViewModel model = e.AddedItems[0] as WidgetTBMainViewModel;
            if (model != null)
            {
                this.IsViewAssociate = model.IsViewAssociate;
                this.AssociateMenuTooltip = model.AssociateMenuTooltip;
                this.AssociateMenuEdable = model.AssociateMenuEdable;
                this.AssociateCommand = model.AssociateCommand;
            }
        }
    }
}
