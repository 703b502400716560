/*
 * Groups the MoveItem objects of one drag so they move together as a block. The list constructor
 * records whether their original indexes are consecutive. The move methods pass one offset to
 * every item, AddIndex and SetFirstIndex renumber the block, and GetMiddle gives its vertical
 * centre from the first and last items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Lib.Base;
using System.Threading.Tasks;

namespace Lib.Drag
{
    public partial class DragMoveItems<TSourceObject, TDataContext> where TSourceObject : ContentControl
    {
        private bool _isShow = false;
        private double _oldOpacity;
        private int _oldZIndex;
        private readonly bool _hasSeparateItem;
        
        public List<MoveItem<TSourceObject, TDataContext>> Items { get; private set; }

        public bool HasSeparateItem
        {
            get { return _hasSeparateItem; }
        }

        /// <summary>
        /// Leaves the list empty and HasSeparateItem false; FristMoveItem, LastMoveItem and
        /// GetMiddle throw until items are added.
        /// </summary>
        public DragMoveItems()
        {
            Items = new List<MoveItem<TSourceObject, TDataContext>>();
        }

        public DragMoveItems(List<MoveItem<TSourceObject, TDataContext>> moveItems)
        {
            Items = moveItems;

            // Needs a non-empty list, as moveItems[0] throws otherwise. Each OriginalIndex must be
            // one more than the one before it: for 3, 4, 6 the third check expects 5, finds 6 and
            // sets _hasSeparateItem.
            int tempIndex = moveItems[0].OriginalIndex;
            foreach (MoveItem<TSourceObject, TDataContext> item in moveItems)
            {
                if (item.OriginalIndex != tempIndex)
                {
                    _hasSeparateItem = true;
                    break;
                }
                tempIndex++;
            }
        }

        public MoveItem<TSourceObject, TDataContext> FristMoveItem
        {
            get { return Items[0]; }
        }

        public MoveItem<TSourceObject, TDataContext> LastMoveItem
        {
            get { return Items.Last(); }
        }

        public bool Contains(int index)
        {
            // Compares the current Index, which changes as items move, not OriginalIndex.
            return Items.Exists(i => i.Index == index);
        }

        /// <summary>
        /// 将所有元件移动到拖动位置.
        /// </summary>
        /// <param name="absOffsetY"></param>
        /// <returns></returns>
        public Task MoveByDragAsync(double absOffsetY, FrameworkElement container)
        {
            List<Task> tasks = new List<Task>();
            foreach (MoveItem<TSourceObject, TDataContext> item in Items)
                tasks.Add(item.MoveByDragAsync(absOffsetY, container));

            // The returned task completes once every item's animation task has completed.
            return TaskEx.WhenAll(tasks);
        }

        /// <summary>
        /// 将所有元件移动到拖动位置.
        /// </summary>
        /// <param name="absOffsetY"></param>
        public void MoveByDrag(double absOffsetY)
        {
            // Show runs before any item is moved, so the block is shown before its first offset is
            // applied.
            Show();

            foreach (MoveItem<TSourceObject, TDataContext> item in Items)
                item.MoveByDrag(absOffsetY);
        }

        /// <summary>
        /// 将多个元件的都增加一定的 Index.
        /// </summary>
        /// <param name="offsetIndex"></param>
        public void AddIndex(int offsetIndex)
        {
            foreach (MoveItem<TSourceObject, TDataContext> item in Items)
            {
                // Shifts every index by the same amount, so gaps between items are kept;
                // SetFirstIndex closes them instead.
                item.Index = item.Index + offsetIndex;
            }
        }

        /// <summary>
        /// 设置起介 Index
        /// </summary>
        /// <param name="index"></param>
        public void SetFirstIndex(int index)
        {
            // Renumbers consecutively from index whatever the previous values were:
            // SetFirstIndex(5) on three items gives 5, 6, 7.
            int tempIndex = index;
            foreach (MoveItem<TSourceObject, TDataContext> item in Items)
            {
                item.Index = tempIndex;

                tempIndex++;
            }
        }

        /// <summary>
        /// 返回一堆元件的中点
        /// </summary>
        /// <returns></returns>
        public double GetMiddle()
        {
            MoveItem<TSourceObject, TDataContext> firstItem = FristMoveItem;
            MoveItem<TSourceObject, TDataContext> lastItem = LastMoveItem;
            // Assumes Items are ordered by Top. With first Top 100, last Top 160 and last height
            // 30, the span is 90 and the middle 145.
            double actualHeight = lastItem.Top - firstItem.Top + lastItem.ActualHeight;
            return firstItem.Top + (actualHeight / 2);
        }
    }
}
