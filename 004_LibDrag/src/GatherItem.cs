/*
 * A MoveItem copy whose original index and top are taken from the source item's current Index and
 * Top, plus a settable TargetIndex.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace Lib.Drag
{
    public class GatherItem<TSourceObject, TDataContext> : MoveItem<TSourceObject, TDataContext> where TSourceObject : ContentControl
    {
        public int TargetIndex { get; set; }

        public GatherItem(MoveItem<TSourceObject, TDataContext> item) : base(item.Index, item.SourceObject, item.Top, item.ActualHeight)
        {
        }
    }
}
