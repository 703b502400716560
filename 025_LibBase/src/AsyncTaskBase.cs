using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Lib.Base
{
    /// <summary>
    /// An awaited reply: Task completes when a subclass sets the result or an error, faults with a
    /// TimeoutException once timeOutMs pass without one, and is cancelled by the token.
    /// </summary>
    public abstract class AsyncTaskBase<TResult>
    {
        private readonly TaskCompletionSource<TResult> _completion = new TaskCompletionSource<TResult>();

        protected AsyncTaskBase(CancellationToken? cancelToken, int timeOutMs)
        {
            var timeout = new CancellationTokenSource(timeOutMs);
            timeout.Token.Register(() => SetException(new TimeoutException(GetType().Name + " timed out after " + timeOutMs + " ms.")));
            _completion.Task.ContinueWith(t => timeout.Dispose(), TaskContinuationOptions.ExecuteSynchronously);

            if (cancelToken.HasValue)
                cancelToken.Value.Register(() => _completion.TrySetCanceled());
        }

        public Task<TResult> Task
        {
            get { return _completion.Task; }
        }

        protected bool SetResult(TResult result)
        {
            return _completion.TrySetResult(result);
        }

        protected bool SetException(Exception ex)
        {
            if (!_completion.TrySetException(ex))
                return false;
            LogException(ex);
            return true;
        }

        protected virtual void LogException(Exception ex)
        {
            Trace.TraceError("{0}: {1}", GetType().Name, ex);
        }
    }
}
