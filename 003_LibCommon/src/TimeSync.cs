/*
 * Reports estimated server time: after the first SyncTime, a one-second timer raises
 * ServerTimeRefresh with the local clock shifted by the stored offset, and ServerTime gives the
 * same value on demand. Before any sync, the timer is stopped, ServerTime and OffsetSpan are null
 * and no event fires.
 */
using System;
using System.Windows.Threading;
using Lib.Base;

namespace Lib.Common
{
    /// <summary>
    /// Keeps a clock in step with a server by storing the server-minus-local offset once, then
    /// deriving server time from the local clock on every tick and read.
    /// </summary>
    public sealed class TimeSync : IDisposable
    {
        private readonly DispatcherTimer _timer;
        private TimeSpan? _offetTs;

        public TimeSync()
        {
            // A DispatcherTimer ticks on the dispatcher of the thread that creates it, so handlers
            // run there.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += Timer_ServerTimeSync;
        }

        public void Dispose()
        {
            _timer.Stop();
        }

        public void SyncTime(TimeCode timeCode)
        {
            // Frame and parity are dropped; only whole seconds feed the offset.
            SyncTime(new DateTime(timeCode.Year, timeCode.Month, timeCode.Day, timeCode.Hour, timeCode.Minute, timeCode.Second));
        }

        public void SyncTime(DateTime dateTime)
        {
            // Server 10:00:05 against local 10:00:00 stores +5 s; later readings add 5 s to the
            // local clock, so a change of the local clock moves them too.
            _offetTs = dateTime - DateTime.Now;
            _timer.Stop();
            // Stopping and starting again realigns the ticks to the sync moment, and the first
            // sync is what starts the timer.
            _timer.Start();
        }

        private void Timer_ServerTimeSync(object sender, EventArgs e)
        {
            if (_offetTs.HasValue)
            {
                var serverTime = DateTime.Now.Add(_offetTs.Value);

                OnServerTimeRefresh(new EventArgsT<DateTime>(serverTime));
            }
        }

        public event EventHandler<EventArgsT<DateTime>> ServerTimeRefresh;

        private void OnServerTimeRefresh(EventArgsT<DateTime> e)
        {
            var handle = ServerTimeRefresh;
            if (handle != null)
                handle(this, e);
        }

        public DateTime? ServerTime
        {
            get
            {
                return _offetTs.HasValue ? DateTime.Now.Add(_offetTs.Value) : (DateTime?)null;
            }
        }

        public TimeSpan? OffsetSpan
        {
            get { return _offetTs.HasValue ? _offetTs.Value : (TimeSpan?)null; }
        }

        public bool IsHasServerTime
        {
            get { return _offetTs.HasValue; }
        }
    }
}
