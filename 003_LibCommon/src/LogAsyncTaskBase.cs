/*
 * Adapts the async task base so that its exceptions and received messages go to the application
 * log, using the concrete subclass's type name as the context. Subclasses only supply the task
 * logic.
 */
using System;
using System.Threading;
using Lib.AppLog;
using Lib.Base;

namespace Lib.Common {
  /// <summary>
  /// T17异步消息机制
  /// </summary>
  /// <typeparam name="TResult"></typeparam>
  public abstract class LogAsyncTaskBase<TResult> : AsyncTaskBase<TResult> {

    /// <summary>
    /// The default timeout is 1000 * 4 = 4000 ms.
    /// </summary>
    protected LogAsyncTaskBase(CancellationToken? cancelToken, int timeOutMs = 1000 * 4) : base(cancelToken, timeOutMs) {
    }

    protected override void LogException(Exception ex) {
      Logger.Error("LogAsyncTaskBase", GetType().Name, ex);
    }

    /// <summary>
    /// 记录接收端的日志
    /// </summary>
    /// <param name="msg">消息</param>
    /// <param name="ex">错误</param>
    protected void LogReceive(string msg, Exception ex = null) {
      // Logged at Info level even when an exception is passed. Example: a subclass named Foo logs
      // "[Foo] msg".
      Logger.Info("LogAsyncTaskBase", string.Format("[{0}] {1}", GetType().Name, msg), ex);
    }

  }
}
