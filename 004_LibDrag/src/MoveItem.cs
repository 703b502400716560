/*
 * Tracks one item's vertical displacement during a reorder drag and applies it to the control as a
 * Y translation, either directly or through Animation. It keeps the original top and index for
 * reset, the current Index and Top, the accumulated _offsetY, and a base offset set by
 * InitDragMoveIndex so later pointer offsets are counted from the item's new slot. Move and MoveTo
 * shift by whole item heights, the drag methods follow the pointer, and MoveResetAsync animates
 * back to the start.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lib.Base;
using System.Threading.Tasks;

namespace Lib.Drag
{
    public partial class MoveItem<TSourceObject, TDataContext> where TSourceObject : ContentControl
    {
        /// <summary>
        /// Duration in milliseconds of every animated move in this class.
        /// </summary>
        private const int MoveMs = 200;

        /// <summary>
        /// 用于重置
        /// </summary>
        private readonly double _originalTop;
        /// <summary>
        /// 当前元素的 Y 偏移量.用于重置动画
        /// </summary>
        private double _offsetY;
        /// <summary>
        /// 当前移动元素的索引,(这个会随着位置变化,可以不与实际索引相等)
        /// </summary>
        private int _index;
        /// <summary>
        /// 当变化次序时,position:relative 的位置已发生了变化,这里就需要重新设置 TranslateTransform.
        /// </summary>
        private double _dragMoveBaseOffsetY;

        public double OriginalTop
        {
            get { return _originalTop; }
        }

        /// <summary>
        /// 原始索引
        /// </summary>
        public int OriginalIndex { get; private set; }

        /// <summary>
        /// 当前索引
        /// </summary>
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public double ActualHeight { get; private set; }

        public TSourceObject SourceObject { get; private set; }

        /// <summary>
        /// 用于分离拖动过的元素
        /// </summary>
        public double TranslateTransformOffsetY
        {
            // Position of the current slot from the container top, assuming equal item heights:
            // Index 4 with height 25 gives 100.
            get { return Index * ActualHeight; }
        }

        /// <summary>
        /// 用于智能平滑滚动
        /// </summary>
        public double Top { get; set; }

        /// <summary>
        /// 用于智能平滑滚动
        /// </summary>
        public double Bottom
        {
            get { return Top + ActualHeight; }
        }

        public void Move(FrameworkElement container, int indexCount, bool isAnimation)
        {
            // Top, Index and _offsetY change together. With height 30 and indexCount -2, Top and
            // _offsetY drop by 60 and Index by 2; since _offsetY accumulates, the transform always
            // holds the total distance from the original position.
            Top += ActualHeight * indexCount;

            Index += indexCount;
            _offsetY += ActualHeight * indexCount;

            if (isAnimation)
                Animation.Move(SourceObject, MoveMs, 0, _offsetY, container);
            else
                TranslateTransform.Y = _offsetY;
        }

        public void MoveTo(FrameworkElement container, int moveToIndex, bool isAnimation)
        {
            // Turns an absolute target index into the relative count Move expects: from index 5 to
            // 2 moves by -3 slots.
            int offsetIndex = moveToIndex - _index;
            Move(container, offsetIndex, isAnimation);
        }

        /// <summary>
        /// 用于-当拖走元素时,自动分离
        /// </summary>
        public bool IsCollapsed { get; set; }

        /// <summary>
        /// 元素重置动画并回到原来的位置. 仅在目标容器取消插入动画后调用
        /// </summary>
        /// <returns></returns>
        public Task MoveResetAsync(FrameworkElement container)
        {
            // Original index and top are restored and the offset is zeroed before the animation
            // starts, so the item's values are already final while it animates back.
            Index = OriginalIndex;
            Top = _originalTop;
            _offsetY = 0;

            return Animation.MoveAsync(SourceObject, MoveMs, 0, _offsetY, container);
        }

        public Task MoveByDragAsync(double absOffsetY, FrameworkElement container)
        {
            // The index is Top divided by height, truncated toward zero: Top 95 with height 30
            // gives 3, and a small negative Top such as -10 gives 0.
            _offsetY = _dragMoveBaseOffsetY + absOffsetY;
            Top = OriginalTop + _offsetY;
            Index = (int) (Top / ActualHeight);

            return Animation.MoveAsync(SourceObject, MoveMs, 0, _offsetY, container);
        }

        public void MoveByDrag(double absOffsetY)
        {
            // Top includes the base offset from InitDragMoveIndex, so it matches the translation
            // applied below.
            Top = OriginalTop + _dragMoveBaseOffsetY + absOffsetY;
            _offsetY = absOffsetY;
            TranslateTransform.Y = _dragMoveBaseOffsetY + absOffsetY;
        }

        /// <summary>
        /// Index starts equal to OriginalIndex, and _offsetY and the drag base offset start at
        /// zero.
        /// </summary>
        public MoveItem(int index, TSourceObject sourceObject, double top, double actualHeight)
        {
            _originalTop = top;
            OriginalIndex = index;
            ActualHeight = actualHeight;
            Index = OriginalIndex;
            SourceObject = sourceObject;
        }

        public void InitDragMoveIndex(FrameworkElement container, int dragMoveIndex)
        {
            // Item at Index 5 with height 30 and dragMoveIndex 2: the base becomes -90 and the
            // item jumps to slot 2 without animation, so later drag offsets are added to that
            // slot.
            int offsetIndex = dragMoveIndex - Index;
            _dragMoveBaseOffsetY = offsetIndex * ActualHeight;

            MoveTo(container, dragMoveIndex, false);
        }
    }
}
