/*
 * Fixed record of an index, a content control and its data context, set once in the constructor;
 * OrderChangedEventArgs and DragInsertedEventArgs carry it.
 */
using System;
using System.Windows.Controls;

namespace Lib.Drag
{
    public class OrderItem<TSourceObject, TDataContext> where TSourceObject : ContentControl
    {
        public int Index { get; private set; }

        public TSourceObject SourceObject { get; private set; }

        public TDataContext DataContext { get; private set; }

        public OrderItem(int index, TSourceObject sourceObject, TDataContext dataContext)
        {
            Index = index;
            SourceObject = sourceObject;
            DataContext = dataContext;
        }
    }
}
