/*
 * Fixed record of two indexes, IndexBeforeDelete and IndexAfterDelete, with a control and its data
 * context; OrderChangedEventArgs carries it as MoveToItem.
 */
using System.Windows.Controls;

namespace Lib.Drag
{
    public class MoveToItem<TSourceObject, TDataContext> where TSourceObject : ContentControl
    {
        public int IndexAfterDelete { get; private set; }

        public int IndexBeforeDelete { get; private set; }

        public TSourceObject SourceObject { get; private set; }

        public TDataContext DataContext { get; private set; }

        public MoveToItem(int indexAfterDelete, int indexBeforeDelete, TSourceObject sourceObject, TDataContext dataContext)
        {
            IndexAfterDelete = indexAfterDelete;
            IndexBeforeDelete = indexBeforeDelete;
            SourceObject = sourceObject;
            DataContext = dataContext;
        }
    }
}
