using System.Windows;

namespace Lib.Drag
{
    /// <summary>
    /// Drag source side: claims a pressed element, fills the DataObject and follows the drag until
    /// the drop. DataProviderBase is the standard implementation.
    /// </summary>
    public interface IDataProvider
    {
        object SourceObject { get; }

        /// <summary>
        /// Data handed to the drop target, gathered when the drag starts.
        /// </summary>
        object DragData { get; }

        Point StartPosition { get; set; }

        bool NeedsCaptureMouse { get; }

        bool HasAdorner { get; }

        DragDropEffects AllowedEffects { get; }

        bool IsSupportedContainerAndObject(bool initFlag, object dragSourceContainer, object dragSourceObject, object dragOriginalSourceObject, object dragSource);

        void SetData(ref DataObject data);

        void DragSource_StartDrag(object sourceObject);

        void DragSource_GetDragData(object sourceObject);

        void DragSource_GetDragNo(out int dragNo);

        void DragSource_QueryContinueDrag(object sender, QueryContinueDragEventArgs e);

        void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e);

        void SetAdorners();

        void RefreshMousePointForDragAdorners();

        void ClearDragAdorners();

        void DoDroped(DragDropEffects resultEffects);
    }
}
