/*
 * Sends ICMP echo requests through one shared Ping instance and reports only whether a reply came
 * back successfully.
 */
using System;
using System.Net.NetworkInformation;

namespace Truck.Unity
{
    public class PingUnity
    {
        public static PingUnity Instance = new PingUnity();
        private readonly Ping _pingSender;

        private PingUnity()
        {
            _pingSender = new Ping();
        }

        /// <summary>
        /// Calls are serialized on this instance because the single Ping object is reused for every
        /// send.
        /// </summary>
        public bool Ping(string ip, int timeout)
        {
            // ReSharper disable once InconsistentlySynchronizedField
            lock (this)
            {
                try
                {
                    if (string.IsNullOrEmpty(ip) || ip.Equals("0.0.0.0")) return false;
                    var reply = _pingSender.Send(ip, timeout);
                    return reply != null && reply.Status == IPStatus.Success;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
