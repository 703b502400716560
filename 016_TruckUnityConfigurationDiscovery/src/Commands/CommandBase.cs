/*
 * Base for timed discovery commands. Subclasses create and wire _timer, Start runs it and logs any
 * failure instead of throwing, and Dispose unregisters the command and releases the timer.
 */
using System;
using System.Timers;
using Torbetor.Discovery;

namespace Truck.Unity.Configuration.Discovery.Commands
{
    internal abstract class CommandBase
    {
        protected Timer _timer;

        /// <summary>
        /// Counts attempts from 1. Subclasses compare it against 2, which allows two retries.
        /// </summary>
        protected int _retryCount = 1;

        internal abstract void Received(DiscoverySignatureDto deviceDto, string guid);

        internal abstract bool Exists(string guid, DiscoverySignatureDto data);

        internal virtual void Start()
        {
            try
            {
                _timer.Start();
            }
            catch (Exception ex) 
            {
                Logger.Error("TruckManager.log", "Start timer error!", ex);
            }
        }

        internal virtual void Dispose()
        {
            CommandUnity.Instance.Remove(this);
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
            }

            GC.Collect();
        }
    }
}
