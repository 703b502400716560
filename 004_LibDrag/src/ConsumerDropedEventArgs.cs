using System;
using System.Windows;

namespace Lib.Drag
{
    /// <summary>
    /// DataConsumerBase.Droped事件时使用
    /// </summary>
    public class ConsumerDropedEventArgs<TSourceObject> : EventArgs
        where TSourceObject : class
    {
        /// <summary>
        /// The dragged object: the provider's SourceObject, or the dropped files or text.
        /// </summary>
        public TSourceObject SourceObject { get; private set; }
        public IDataProvider DataProvider { get; private set; }
        /// <summary>
        /// The data the provider supplied through its GetDragData step, as read back from the drop.
        /// </summary>
        public object DropedDataByGetDragData { get; private set; }
        public DragEventArgs DragEventArgs { get; private set; }
        /// <summary>
        /// 事件构造函数
        /// </summary>
        public ConsumerDropedEventArgs(TSourceObject sourceObject, IDataProvider provider, object dropedDataForGetDragData, DragEventArgs args)
        {
            SourceObject = sourceObject;
            DataProvider = provider;
            DropedDataByGetDragData = dropedDataForGetDragData;
            DragEventArgs = args;
        }
    }
}
