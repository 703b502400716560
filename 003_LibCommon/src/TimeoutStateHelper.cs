/*
 * Raises Disconnect when 2000 ms or more pass without a CalcTime call, and raises Connect when
 * calls resume. A repeating timer checks a stopwatch that CalcTime restarts. Both the stopwatch
 * and the timer are static, so all instances share one elapsed time and one interval.
 */
using System;
using System.Diagnostics;
using System.Timers;

namespace Lib.Common {
  /// <summary>
  /// 设备连接状态判断
  /// </summary>
  public class TimeoutStateHelper {
    /// <summary>
    /// 统计时间
    /// </summary>
    private static readonly Stopwatch Ticker = new Stopwatch();

    /// <summary>
    /// 定时判断
    /// </summary>
    private static readonly Timer TimeOutTimer = new Timer();

    /// <summary>
    /// Tracks whether Disconnect has been raised, so that each event fires once per state change.
    /// </summary>
    private bool _isRaiseEventDisconnected;

    public TimeoutStateHelper(double checkTimeout) {
      TimeOutTimer.Interval = checkTimeout;
      // Each new instance sets the shared interval and adds one more handler to the shared timer.
      TimeOutTimer.Elapsed += TimeOutTimer_Elapsed;
    }

    /// <summary>
    /// 连接事件
    /// </summary>
    public event EventHandler Connect;
    /// <summary>
    /// 触发Connect事件
    /// </summary>
    private void OnConnect() {
      var handler = Connect;
      if (handler != null) handler(this, EventArgs.Empty);
    }

    /// <summary>
    /// 断开连接事件
    /// </summary>
    public event EventHandler Disconnect;
    /// <summary>
    /// 触发Disconnect事件
    /// </summary>
    private void OnDisconnect() {
      var handler = Disconnect;
      if (handler != null) handler(this, EventArgs.Empty);
    }

    /// <summary>
    /// 判断视频机是否已超时
    /// </summary>
    public bool IsTimeout { get; private set; }

    /// <summary>
    /// 是否超时检测
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TimeOutTimer_Elapsed(object sender, ElapsedEventArgs e) {
      // The timer stops during the check and starts again afterwards, so a slow handler is not
      // re-entered by the next tick.
      TimeOutTimer.Stop();

      if (Ticker.ElapsedMilliseconds >= 2000) {
        IsTimeout = true;
        //变更为disconnect状态；通知UI disconnect。
        if (!_isRaiseEventDisconnected) {
          _isRaiseEventDisconnected = true;
          OnDisconnect();
        }
      }
      else {
        IsTimeout = false;

        // Connect fires only after a Disconnect, never on the first on-time check.
        if (_isRaiseEventDisconnected) {
          _isRaiseEventDisconnected = false;
          OnConnect();
        }
      }

      TimeOutTimer.Start();
    }

    /// <summary>
    /// 开始超时检测
    /// </summary>
    public void Start() {
      Ticker.Start();
      TimeOutTimer.Start();
    }

    /// <summary>
    /// 计时重新开始
    /// </summary>
    public void CalcTime() {
      // Call this whenever the device responds. Start must run first for the timer to tick.
      Ticker.Restart();
    }
  }
}
