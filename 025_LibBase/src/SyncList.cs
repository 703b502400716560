using System;
using System.Collections;
using System.Collections.Generic;

namespace Lib.Base
{
    /// <summary>
    /// A List that hands out its lock object, so that callers can lock around compound operations.
    /// </summary>
    [Serializable]
    public class SyncList<T> : List<T>
    {
        public object SyncRoot => ((ICollection)this).SyncRoot;
    }
}
