using System.Windows;

namespace Lib.Drag
{
    /// <summary>
    /// Drop target side; DropManager forwards the target's drag events to it.
    /// </summary>
    public interface IDataConsumer
    {
        void DropTarget_DragEnter(object sender, DragEventArgs e);

        void DropTarget_DragOver(object sender, DragEventArgs e);

        void DropTarget_Drop(object sender, DragEventArgs e);

        void DropTarget_DragLeave(object sender, DragEventArgs e);
    }
}
