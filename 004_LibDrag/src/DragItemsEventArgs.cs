/*
 * Event data wrapping a list of content controls, fixed at construction and stored as given.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Lib.Drag
{
    public class DragItemsEventArgs<TSourceObject> : EventArgs where TSourceObject : ContentControl
    {
        public DragItemsEventArgs(List<TSourceObject> dragItems)
        {
            DragItems = dragItems;
        }

        public List<TSourceObject> DragItems { get; private set; }
    }
}
