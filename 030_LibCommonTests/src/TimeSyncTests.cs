using System;
using Lib.Common;
using NUnit.Framework;

namespace Lib.Common.Tests
{
    [TestFixture]
    public class TimeSyncTests
    {
        [Test]
        public void ServerTimeFollowsTheSyncedClock()
        {
            using (var sync = new TimeSync())
            {
                sync.SyncTime(DateTime.Now.AddHours(-1));

                // The five-second tolerance covers the time between the sync and this check.
                Assert.That(sync.ServerTime.Value, Is.EqualTo(DateTime.Now.AddHours(-1)).Within(TimeSpan.FromSeconds(5)));
            }
        }
    }
}
