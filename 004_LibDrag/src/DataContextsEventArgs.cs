/*
 * Event data carrying a list of data contexts; it starts as an empty list, and the setter can
 * replace it with any list, including null.
 */
using System;
using System.Collections.Generic;

namespace Lib.Drag
{
    public class DataContextsEventArgs<TDataContext> : EventArgs
    {
        private List<TDataContext> _dataContexts = new List<TDataContext>();
        public List<TDataContext> DataContexts
        {
            get { return _dataContexts; }
            set { _dataContexts = value; }
        }
    }
}
