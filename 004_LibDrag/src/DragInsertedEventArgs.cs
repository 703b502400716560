/*
 * Event data for an insert: the order item inserted at, the data items being inserted and the data
 * provider, all fixed at construction. IsCancel is the only settable member, so a handler can flag
 * the insert as cancelled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Lib.Drag
{
    public class DragInsertedEventArgs<TSourceObject, TDataContext> : EventArgs where TSourceObject : ContentControl
    {
        public DragInsertedEventArgs(OrderItem<TSourceObject, TDataContext> insertToItem, List<DataItem<TSourceObject, TDataContext>> insertingItems, IDataProvider dataProvider)
        {
            InsertedToItem = insertToItem;
            InsertingItems = insertingItems;
            DataProvider = dataProvider;
        }

        public OrderItem<TSourceObject, TDataContext> InsertedToItem { get; private set; }

        public List<DataItem<TSourceObject, TDataContext>> InsertingItems { get; private set; }

        public IDataProvider DataProvider { get; private set; }

        /// <summary>
        /// 取消插入
        /// </summary>
        public bool IsCancel { get; set; }
    }
}
