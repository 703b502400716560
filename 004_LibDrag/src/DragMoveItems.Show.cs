using System.Windows.Controls;

namespace Lib.Drag
{
    public partial class DragMoveItems<TSourceObject, TDataContext> where TSourceObject : ContentControl
    {
        /// <summary>
        /// Makes the dragged items fully visible and lifts them above their neighbours, keeping the
        /// first item's opacity and z-order as they were; a second call changes nothing.
        /// </summary>
        public void Show()
        {
            if (_isShow || Items.Count == 0)
                return;
            _isShow = true;

            _oldOpacity = FristMoveItem.SourceObject.Opacity;
            _oldZIndex = Panel.GetZIndex(FristMoveItem.SourceObject);
            foreach (MoveItem<TSourceObject, TDataContext> item in Items)
            {
                item.SourceObject.Opacity = 1;
                Panel.SetZIndex(item.SourceObject, _oldZIndex + 1);
            }
        }
    }
}
