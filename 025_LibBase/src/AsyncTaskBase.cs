using System;
using System.Threading;

namespace Lib.Base
{
    /// <summary>
    /// Base of an awaited reply (Lib.Common LogAsyncTaskBase): the token that cancels it, how long
    /// it may wait, and where its failures are logged.
    /// </summary>
    public abstract class AsyncTaskBase<TResult>
    {
        protected AsyncTaskBase(CancellationToken? cancelToken, int timeOutMs)
        {
        }

        protected virtual void LogException(Exception ex)
        {
        }
    }
}
