/*
 * Holds a list of data items whose reference is fixed; it starts empty and callers change only its
 * contents.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Lib.Drag
{
    public class InsertingItems<TSourceObject, TDataContext> where TSourceObject : ContentControl
    {
        private readonly List<DataItem<TSourceObject, TDataContext>> _items = new List<DataItem<TSourceObject, TDataContext>>();
        public List<DataItem<TSourceObject, TDataContext>> Items
        {
            get { return _items; }
        }
    }
}
