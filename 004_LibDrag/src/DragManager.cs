/*
 * Turns mouse input on a drag source into WPF drag-and-drop operations driven by registered data
 * providers. A left press anywhere in the root window, without Shift, picks the first provider
 * that accepts the pressed element and records start points. A move past the system minimum drag
 * distance then runs DragDrop.DoDragDrop with a DataObject that provider fills, forwards feedback
 * to it, and reports the resulting effects. _currDataProvider, _dragInProgress and
 * _dragSourceStartPosition carry state from press to move to release. Every member is marked
 * Synchronized, so calls lock on the manager instance.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Lib.Base;

namespace Lib.Drag
{
    public class DragManager
    {
        /// <summary>
        /// Provider chosen at mouse press; null when no press has been accepted, after release, and
        /// after a completed drag.
        /// </summary>
        IDataProvider _currDataProvider;
        /// <summary>
        /// Providers in registration order, without duplicates; the mouse handlers are hooked while
        /// this list is non-empty.
        /// </summary>
        readonly List<IDataProvider> _managedDataProviders = new List<IDataProvider>();
        /// <summary>
        /// Set while StartDragByManual runs, so MouseMove does not start a second drag.
        /// </summary>
        bool _dragInProgress;
        /// <summary>
        /// Press position relative to DragSource, compared against later move positions in the same
        /// coordinates.
        /// </summary>
        Point _dragSourceStartPosition;

        [MethodImpl(MethodImplOptions.Synchronized)]
        public DragManager(FrameworkElement dragSource, Window rootWindow = null)
        {
            DragSource = dragSource;
            // When no window is passed, Window.GetWindow looks up the window hosting DragSource.
            // RegEvent subscribes to that window, so DragSource should already be placed in one.
            _rootWindow = rootWindow;
            if (_rootWindow == null)
                _rootWindow = Window.GetWindow(DragSource);
        }
        public FrameworkElement DragSource { get; private set; }
        /// <summary>
        /// When true, MouseMove never starts a drag, and the caller must call StartDragByManual
        /// itself after a press has chosen a provider.
        /// </summary>
        public bool IsStartDragByManual { get; set; }
        readonly Window _rootWindow;
        #region IManager 成员
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool StartDragByManual()
        {
            // Returns false with no drag when no provider was chosen, because DoDragDrop_Start
            // then yields null.
            _dragInProgress = true;
            var result = DoDragDrop_Start();
            if (result == null)
                return false;
            // Capture is released only when MouseMovePressed took it for this provider.
            if (_currDataProvider.NeedsCaptureMouse)
                DragSource.ReleaseMouseCapture();
            DoDroped(result.Value);
            _currDataProvider.ClearDragAdorners();
            // Clears any cursor override so WPF resumes normal cursor selection.
            Mouse.OverrideCursor = null;
            _currDataProvider = null;
            _dragInProgress = false;
            return true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void RegEvent()
        {
            DragSource.PreviewMouseMove += DragSource_PreviewMouseMove;
            DragSource.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
            _rootWindow.PreviewMouseLeftButtonDown += Window_PreviewMouseLeftButtonDown;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void UnRegEvnet()
        {
            DragSource.PreviewMouseMove -= DragSource_PreviewMouseMove;
            DragSource.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            _rootWindow.PreviewMouseLeftButtonDown -= Window_PreviewMouseLeftButtonDown;
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddDataProvider(IDataProvider dataProvider)
        {
            // Handlers are hooked on the first add, before the duplicate check, so they are
            // attached once per empty-to-non-empty change.
            if (_managedDataProviders.Count == 0)
                RegEvent();
            if (!_managedDataProviders.Exists(i => i == dataProvider))
                _managedDataProviders.Add(dataProvider);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveDataProvider(IDataProvider dataProvider)
        {
            // Removing an unregistered provider is a no-op, but it still unhooks the handlers when
            // the list is empty.
            _managedDataProviders.Remove(dataProvider);
            if (_managedDataProviders.Count == 0)
                UnRegEvnet();
        }
        #endregion
        #region Base – DataProvider事件操作
        /// <summary>
        /// DataProvider需要的Mouse按下事件
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool MouseMovePressed(object sender, MouseEventArgs e)
        {
            foreach (IDataProvider i in _managedDataProviders)
            {
                // The first provider in registration order that accepts the press wins; later ones
                // are not asked.
                if (i.IsSupportedContainerAndObject(true, sender, e.Source, e.OriginalSource, DragSource))
                {
                    _currDataProvider = i;
                    // Start point is taken relative to the drag source so that MouseMove can measure
                    // the drag distance in the same coordinates.
                    _dragSourceStartPosition = e.GetPosition(DragSource);
                    // Finds the clicked element or its nearest ancestor of the provider's
                    // SourceObject type, so StartPosition is the press point inside that item.
                    var item = UIHelper.FindParentControlIncludingMe((DependencyObject)e.OriginalSource, _currDataProvider.SourceObject.GetType());
                    _currDataProvider.StartPosition = e.GetPosition(item as IInputElement);
                    if (_currDataProvider.NeedsCaptureMouse)
                        DragSource.CaptureMouse();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// DataProvider需要的Mouse移动事件
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void MouseMove(object sender, MouseEventArgs e)
        {
            // Only after an accepted press, with no drag running and no manual mode, and only if
            // the provider still accepts this move.
            if (_currDataProvider != null && !_dragInProgress && !IsStartDragByManual && _currDataProvider.IsSupportedContainerAndObject(false, sender, e.Source, e.OriginalSource, DragSource))
            {
                // Sender is DragSource, because the handler is attached there, so pt and the start
                // point share coordinates.
                Point pt = e.GetPosition(sender as IInputElement);
                // If the minimum horizontal distance were 4, a move from (100,50) to (105,50)
                // gives 5 > 4 and starts the drag, while (103,52) does not.
                if (Math.Abs(pt.X - _dragSourceStartPosition.X) > SystemParameters.MinimumHorizontalDragDistance ||
            Math.Abs(pt.Y - _dragSourceStartPosition.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    StartDragByManual();
                }
            }
        }
        /// <summary>
        /// DataProvider需要的Mouse抬起事件
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void MouseMoveReleased()
        {
            // A release without an accepted press changes nothing.
            if (_currDataProvider != null)
            {
                if (_currDataProvider.NeedsCaptureMouse)
                    DragSource.ReleaseMouseCapture();
                _currDataProvider = null;
                _dragInProgress = false;
            }
        }
        #endregion
        #region Windows  事件处理

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Holding Shift suppresses the press, so no provider is chosen and no drag can start
            // from it.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                MouseMovePressed(e.OriginalSource, e);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves without the left button held never start a drag.
            if (e.LeftButton == MouseButtonState.Pressed)
                MouseMove(sender, e);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MouseMoveReleased();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DragSource_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Attached only inside DoDragDrop_Start, where _currDataProvider has been checked for
            // null.
            _currDataProvider.DragSource_QueryContinueDrag(sender, e);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Adorner positions are refreshed before the provider handles feedback.
            if (_currDataProvider.HasAdorner)
                _currDataProvider.RefreshMousePointForDragAdorners();
            _currDataProvider.DragSource_GiveFeedback(sender, e);
        }
        #endregion
        #region Drag 事件操作
        [MethodImpl(MethodImplOptions.Synchronized)]
        private DragDropEffects? DoDragDrop_Start()
        {
            if (_currDataProvider == null)
                return null;
            // Stays None if DoDragDrop throws, so the drop is reported as having no effect.
            var dataEffects = DragDropEffects.None;
            var dataObj = new DataObject();
            // The provider fills the DataObject that DoDragDrop carries.
            _currDataProvider.SetData(ref dataObj);
            // The delegates are kept in locals so the same instances can be detached after the
            // drag.
            var queryContinueDrag = new QueryContinueDragEventHandler(DragSource_QueryContinueDrag);
            DragSource.QueryContinueDrag += queryContinueDrag;
            var giveFeedback = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
            DragSource.GiveFeedback += giveFeedback;
            // The provider hooks run in this order (start, data, number), and adorners are set
            // afterwards, all before the drag loop begins.
            _currDataProvider.DragSource_StartDrag(_currDataProvider.SourceObject);
            _currDataProvider.DragSource_GetDragData(_currDataProvider.SourceObject);
            int no;
            _currDataProvider.DragSource_GetDragNo(out no);

            _currDataProvider.SetAdorners();
            try
            {
                // Blocks until the user drops or cancels and returns the effect the target chose.
                dataEffects = DragDrop.DoDragDrop(DragSource, dataObj, _currDataProvider.AllowedEffects);
            }
            catch
            {
                Debug.WriteLine("DragDrop.DoDragDrop threw an exception");
            }
            // Detached after the drag whether or not it threw, so later drags do not stack
            // handlers.
            DragSource.QueryContinueDrag -= queryContinueDrag;
            DragSource.GiveFeedback -= giveFeedback;

            return dataEffects;
        }

        #endregion
        #region Event Handling
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DoDroped(DragDropEffects resultEffects)
        {
            _currDataProvider.DoDroped(resultEffects);
        }
        #endregion
    }
}
