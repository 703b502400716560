/*
 * Pairs a content control with its data context. Both are set once in the constructor, with no
 * null checks, and are read-only afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Lib.Common;
using Lib.Base;

namespace Lib.Drag
{
    public class DataItem<TSourceObject, TDataContext> where TSourceObject : ContentControl
    {
        public TSourceObject SourceObject { get; private set; }

        public TDataContext DataContext { get; private set; }

        public DataItem(TSourceObject sourceObject, TDataContext dataContext)
        {
            SourceObject = sourceObject;
            DataContext = dataContext;
        }
    }
}
