/*
 * Event data pairing a list of order items with one MoveToItem, both fixed at construction.
 * IsCancel is the only settable member, so a handler can flag the order change as cancelled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Lib.Drag
{
    public class OrderChangedEventArgs<TSourceObject, TDataContext> : EventArgs where TSourceObject : ContentControl
    {
        public OrderChangedEventArgs(List<OrderItem<TSourceObject, TDataContext>> moveFromItems,
            MoveToItem<TSourceObject, TDataContext> moveToItem)
        {
            MoveFromItems = moveFromItems;
            MoveToItem = moveToItem;
        }

        public List<OrderItem<TSourceObject, TDataContext>> MoveFromItems { get; private set; }

        public MoveToItem<TSourceObject, TDataContext> MoveToItem { get; private set; }

        /// <summary>
        /// 取消改变次序
        /// </summary>
        public bool IsCancel { get; set; }
    }
}
