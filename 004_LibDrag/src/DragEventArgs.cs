/*
 * Event-argument classes for the drag library. Each one carries the objects the drag is about,
 * which are fixed at construction. Most also carry a settable field (IsCancel, DragPureString,
 * DragData, Vaule) that an event handler can fill in, and the raiser then reads it back.
 */
using System;
using System.Windows;

namespace Lib.Drag
{
    public class DragPureStringEventArgs<TSourceContainer, TSourceObject> : EventArgs
        where TSourceContainer : UIElement
        where TSourceObject : UIElement
    {
        public DataProviderBase<TSourceContainer, TSourceObject> DataProvider { get; private set; }
        /// <summary>
        /// Unlike DataProvider, this has a public setter, so a handler can supply the string; it
        /// starts as null.
        /// </summary>
        public string DragPureString { get; set; }
        /// <summary>
        /// 事件构造函数
        /// </summary>
        public DragPureStringEventArgs(DataProviderBase<TSourceContainer, TSourceObject> dataProvider)
        {
            DataProvider = dataProvider;
        }
    }
    public class DragCancelEventArgs<TSourceObject> : EventArgs
    where TSourceObject : class
    {
        /// <summary>
        /// 事件构造函数
        /// </summary>
        public DragCancelEventArgs(TSourceObject sourceObject)
        {
            SourceObject = sourceObject;
        }
        /// <summary>
        /// Starts false; a handler sets it to true to ask the raiser to cancel for SourceObject.
        /// </summary>
        public bool IsCancel { get; set; }
        public TSourceObject SourceObject { get; private set; }
    }

    public class DragingDataEventArgs<TSourceObject> : EventArgs
        where TSourceObject : class
    {
        /// <summary>
        /// 事件构造函数
        /// </summary>
        public DragingDataEventArgs(TSourceObject sourceObject)
        {
            SourceObject = sourceObject;
        }
        public TSourceObject SourceObject { get; private set; }
    }
    public class DragNoEventArgs : EventArgs
    {
        public Int32 Vaule { get; set; }
    }
    
    /// <summary>
    /// DataProviderBase.GetDragData时使用
    /// </summary>
    public class DragDataEventArgs<TSourceObject> : EventArgs where TSourceObject : class
    {
        /// <summary>
        /// 事件构造函数
        /// </summary>
        public DragDataEventArgs(TSourceObject sourceObject, object dragData)
        {
            SourceObject = sourceObject;
            DragData = dragData;
        }
        public TSourceObject SourceObject { get; private set; }
        /// <summary>
        /// Starts as the value given to the constructor; the public setter lets a handler replace
        /// it.
        /// </summary>
        public object DragData { get; set; }
    }
    public class ScrollEventArgs : EventArgs
    {
        /// <summary>
        /// Starts false; a handler sets it to true to ask for cancellation.
        /// </summary>
        public bool IsCancel { get; set; }
    }
}
