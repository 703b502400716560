/*
 * Event data built from a data provider. The list of data contexts starts empty and its reference
 * is fixed, so callers can only change its contents.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Lib.Drag
{
    public class DragInsertingBeginEventArgs<TDataContext> : EventArgs
    {
        public DragInsertingBeginEventArgs(IDataProvider dataProvider)
        {
            DataProvider = dataProvider;
        }

        public IDataProvider DataProvider { get; private set; }

        private readonly List<TDataContext> _insertContentControlDataContexts = new List<TDataContext>();
        public List<TDataContext> InsertContentControlDataContexts
        {
            get { return _insertContentControlDataContexts; }
        }
    }
}
