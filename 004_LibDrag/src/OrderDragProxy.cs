/*
 * Lets items of an ItemsControl act as drop targets for "linking". When canLink is true, a single
 * DataConsumerBase is created for the given data formats, attached to each generated item
 * container, and its Droped event is re-raised as this proxy's Droped. When canLink is false, no
 * consumer exists and registration does nothing. LinkedEventArgs bundles a target order item, the
 * items being inserted and the provider.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Lib.Base;

namespace Lib.Drag
{
  
    public class LinkedEventArgs<TSourceObject, TDataContext> : EventArgs
        where TSourceObject : ContentControl 
    {
        public OrderItem<TSourceObject, TDataContext> LinkToItem { get; private set; }
        public List<DataItem<TSourceObject, TDataContext>> InsertingItems { get; private set; }
        public IDataProvider DataProvider { get; private set; }
        public LinkedEventArgs(OrderItem<TSourceObject, TDataContext> linkToItem, List<DataItem<TSourceObject, TDataContext>> insertingItems, IDataProvider dataProvider)
        {
            LinkToItem = linkToItem;
            InsertingItems = insertingItems;
            DataProvider = dataProvider;
        }
    }

    #region  LinkDragProxy

    public class LinkDragProxy<TSourceContainer, TSourceObject>
        where TSourceContainer : ItemsControl
        where TSourceObject : ContentControl
    {
        /// <summary>
        /// One consumer shared by every registered container; null when canLink is false.
        /// </summary>
        readonly DataConsumerBase<TSourceObject> _dcb;
        readonly bool _canLink;

        public event EventHandler<ConsumerDropedEventArgs<TSourceObject>> Droped;
        void OnDroped(object sender, ConsumerDropedEventArgs<TSourceObject> e)
        {
            // With no subscribers, the drop is ignored.
            if (Droped != null)
            {
                Droped(sender, e);
            }
        }
        public bool CanLink { get { return _canLink; } }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="canLink">是否支持连接</param>
        /// <param name="dataFormats">需要Drag的格式列表</param>
        public LinkDragProxy(bool canLink, params string[] dataFormats)
        {
            _canLink = canLink;
            if (canLink)
            {
                _dcb = new DataConsumerBase<TSourceObject>(dataFormats);
                _dcb.Droped += Dcb_Droped;
            }
        }
        /// <summary>
        /// 注册数据接收器
        /// </summary>
        public void RegDataConsumer(TSourceContainer sourceContainer)
        {
            // Without linking, _dcb is null, so registration is skipped.
            if (!_canLink)
                return;
            foreach (var data in sourceContainer.Items)
            {
                // ContainerFromItem returns null for items whose container is not generated yet,
                // such as virtualized ones; those items are skipped until this method is called
                // again. A container of another type makes the cast throw.
                var item = (TSourceObject)sourceContainer.ItemContainerGenerator.ContainerFromItem(data);
                if (item == null)
                {
                    continue;
                }
                // Every container gets the same shared consumer, so a drop on any of them raises
                // the one Droped event.
                DragDropLib.Reg(item, _dcb);
            }
        }
        void Dcb_Droped(object sender, ConsumerDropedEventArgs<TSourceObject> e)
        {
            // Sender is passed through unchanged, so subscribers see the consumer as sender.
            OnDroped(sender, e);
        }
    }
    #endregion
}
