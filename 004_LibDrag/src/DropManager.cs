/*
 * Makes an element a drop target and fans each WPF drag event out to the registered data
 * consumers, in registration order. The constructor fixes whether the tunneling Preview events or
 * the bubbling events are used. Handlers are attached while at least one consumer is registered.
 * In bubbling mode, a DragOver that no consumer marks handled is turned into "no drop allowed".
 * All members are Synchronized on the instance.
 */
using System.Windows;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Lib.Drag
{
    public class DropManager
    {
        /// <summary>
        /// Consumers in registration order, without duplicates; the count drives hooking and
        /// unhooking.
        /// </summary>
        readonly List<IDataConsumer> _dragDropConsumers = new List<IDataConsumer>();

        [MethodImpl(MethodImplOptions.Synchronized)]
        public DropManager(FrameworkElement dropTarget, bool isPreviewDropEvent = false)
        {
            DropTarget = dropTarget;
            // WPF raises drag events on an element only when AllowDrop is true.
            DropTarget.AllowDrop = true;
            // Fixed here, because the setter is private, so UnRegEvent always removes the same set
            // of events RegEvent added.
            IsPreviewDropEvent = isPreviewDropEvent;
        }
        public FrameworkElement DropTarget { get; private set; }
        public bool IsPreviewDropEvent { get; private set; }

        #region IManager 成员
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void RegEvent()
        {
            if (IsPreviewDropEvent)
                DropTarget.PreviewDragEnter += DropTarget_DragEnter;
            else
                DropTarget.DragEnter += DropTarget_DragEnter;

            if (IsPreviewDropEvent)
                DropTarget.PreviewDragOver += DropTarget_PreviewDragOver;
            else
                DropTarget.DragOver += DropTarget_DragOver;


            if (IsPreviewDropEvent)
                DropTarget.PreviewDrop += DropTarget_Drop;
            else
                DropTarget.Drop += DropTarget_Drop;

            if (IsPreviewDropEvent)
                DropTarget.PreviewDragLeave += DropTarget_DragLeave;
            else
                DropTarget.DragLeave += DropTarget_DragLeave;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void UnRegEvent()
        {
            if (IsPreviewDropEvent)
                DropTarget.PreviewDragEnter -= DropTarget_DragEnter;
            else
                DropTarget.DragEnter -= DropTarget_DragEnter;

            if (IsPreviewDropEvent)
                DropTarget.PreviewDragOver -= DropTarget_PreviewDragOver;
            else
                DropTarget.DragOver -= DropTarget_DragOver;

            if (IsPreviewDropEvent)
                DropTarget.PreviewDrop -= DropTarget_Drop;
            else
                DropTarget.Drop -= DropTarget_Drop;

            if (IsPreviewDropEvent)
                DropTarget.PreviewDragLeave -= DropTarget_DragLeave;
            else
                DropTarget.DragLeave -= DropTarget_DragLeave;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddDataConsumer(IDataConsumer dataConsumer)
        {
            // Events are hooked on the first add, before the duplicate check.
            if (_dragDropConsumers.Count == 0)
                RegEvent();
            if (!_dragDropConsumers.Exists(i => i == dataConsumer))
                _dragDropConsumers.Add(dataConsumer);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveConsumer(IDataConsumer dataConsumer)
        {
            _dragDropConsumers.Remove(dataConsumer);
            // Removing the last consumer unhooks every event, so the target stops reacting, though
            // AllowDrop stays true.
            if (_dragDropConsumers.Count == 0)
                UnRegEvent();
        }

        #endregion
        #region 其他 事件
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DropTarget_DragEnter(object sender, DragEventArgs e)
        {
            // Every consumer gets each event even if an earlier one set Handled; none are skipped.
            foreach (var item in _dragDropConsumers)
                item.DropTarget_DragEnter(sender, e);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            foreach (var item in _dragDropConsumers)
                item.DropTarget_DragOver(sender, e);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            foreach (var item in _dragDropConsumers)
                item.DropTarget_DragOver(sender, e);
            // If no consumer handled the event, the effect is forced to None and marked handled,
            // so the cursor shows that no drop is possible.
            if (!e.Handled)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DropTarget_Drop(object sender, DragEventArgs e)
        {
            foreach (var item in _dragDropConsumers)
                item.DropTarget_Drop(sender, e);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DropTarget_DragLeave(object sender, DragEventArgs e)
        {
            foreach (var item in _dragDropConsumers)
                item.DropTarget_DragLeave(sender, e);
        }
        #endregion
    }
}
