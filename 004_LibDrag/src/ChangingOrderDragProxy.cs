/*
 * Wraps an items container so that items being reordered inside it can also be dragged out to
 * another target. When drag-out is enabled, the constructor builds a data provider with the
 * drag-out format and effects, sets its adorner parent to the root window's content, registers the
 * container with DragDropLib and switches the returned manager to manual start. StartDragOut,
 * DragBackIn and EndDrag then drive that manager and provider through one drag, and Dispose
 * unregisters the container. Only the first StartDragOut of a drag starts the manual drag; later
 * calls re-show adorners until EndDrag resets the flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Lib.Drag
{
    public sealed class ChangingOrderDragProxy<TSourceContainer, TSourceObject> : IDisposable
        where TSourceContainer : ItemsControl
        where TSourceObject : ContentControl
    {
        private readonly TSourceContainer _sourceContainer;
        /// <summary>
        /// Set by the first StartDragOut and cleared only by EndDrag, so the manager's manual start
        /// runs once per drag.
        /// </summary>
        private bool _isDragStarted = false;

        public DataProviderBase<TSourceContainer, TSourceObject> PvdDragOut { get; private set; }
        public DragManager DragManager { get; private set; }
        public string DragFormatDragOut { get; private set; }
        public bool CanDragOut { get; private set; }
        public bool CanChangeOrder { get; private set; }
        public List<Type> ExceptTypes { get; private set; }
        public List<string> ExceptNames { get; private set; }
        public List<TSourceObject> CacheDragItems { get; private set; }
        public Window RootWindow { get; private set; }
        public bool IsDragingOut { get; set; }

        public ChangingOrderDragProxy(TSourceContainer sourceContainer, string dragFormatDragOut,
            bool canDragOut, bool canChangeOrder, List<Type> exceptTypes, List<string> exceptNames,
            Window rootWindow, DragDropEffects dragDropEffectsDragOutWhenChangingOrder)
        {
            _sourceContainer = sourceContainer;
            CacheDragItems = new List<TSourceObject>();
            DragFormatDragOut = dragFormatDragOut;
            CanDragOut = canDragOut;
            CanChangeOrder = canChangeOrder;
            ExceptTypes = exceptTypes ?? new List<Type>();
            ExceptNames = exceptNames ?? new List<string>();
            RootWindow = rootWindow;

            // PvdDragOut and DragManager are assigned only here, so with canDragOut false they
            // stay null and StartDragOut, DragBackIn and Dispose have no provider or manager to
            // work with.
            if (canDragOut)
            {
                PvdDragOut = new DataProviderBase<TSourceContainer, TSourceObject>(dragFormatDragOut, null, null, dragDropEffectsDragOutWhenChangingOrder);
                // The cast needs rootWindow.Content to be a UIElement; any other content makes the
                // constructor throw.
                PvdDragOut.SetAdornerParents((UIElement)rootWindow.Content);
                DragManager = DragDropLib.Reg(sourceContainer, rootWindow, PvdDragOut);
                // With this flag set, the drag is begun by the StartDragByManual call in
                // StartDragOut.
                DragManager.IsStartDragByManual = true;
            }
        }

        public bool StartDragOut()
        {
            IsDragingOut = true;
            // A repeated drag-out within the same drag, for example after DragBackIn, only
            // restores the adorners instead of starting a second drag, and reports success.
            if (!_isDragStarted)
            {
                _isDragStarted = true;
                return DragManager.StartDragByManual();
            }
            else
            {
                PvdDragOut.SetAdorners();
                return true;
            }
        }

        public void EndDrag()
        {
            // Resetting _isDragStarted lets the next StartDragOut start a fresh manual drag; the
            // cached items are dropped with it.
            _isDragStarted = false;
            IsDragingOut = false;
            CacheDragItems.Clear();
        }

        public void DragBackIn()
        {
            IsDragingOut = false;
            // Leaves _isDragStarted set, so a later StartDragOut in the same drag takes the
            // adorner-only branch.
            PvdDragOut.ClearDragAdorners();
        }

        public void Dispose()
        {
            DragDropLib.UnReg(_sourceContainer, PvdDragOut);
        }
    }
}
