using System;

namespace Lib.Base
{
    /// <summary>
    /// Event data carrying a single value.
    /// </summary>
    public class EventArgsT<T> : EventArgs
    {
        public EventArgsT(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
