using System;
using Lib.Common;
using NUnit.Framework;

namespace Lib.Common.Tests
{
    [TestFixture]
    public class TimeCodeTests
    {
        [Test]
        public void TimeCodeToStringParsesBack()
        {
            var tc = new TimeCode(FrameRate.PAL, 2020, 5, 3, 10, 5, 7, 12, true);

            string text = tc.ToString();

            Assert.AreEqual("2020-05-03 10:05:07:12.", text);
            Assert.AreEqual(tc, TimeCode.Parse(text, FrameRate.PAL));
        }

        /// <summary>
        /// Drop-frame writes ';' before the frame, and Parse splits on it.
        /// </summary>
        [Test]
        public void TcTimeDropFrameToStringParsesBack()
        {
            var tc = new TcTime(FrameRate.NTSCDrop, 10, 5, 7, 12, true);

            string text = tc.ToString();

            Assert.AreEqual("10:05:07;12.", text);
            Assert.AreEqual(tc, TcTime.Parse(text, FrameRate.NTSCDrop));
        }

        [Test]
        public void TimeCodeSpanAddCarriesFramesIntoSeconds()
        {
            var span = new TimeCodeSpan(1, 0, 2, 5, true);

            var sum = span.Add(new TimeCodeSpan(frames: 20));

            Assert.AreEqual("01:00:03:00.", sum.ToString());
            Assert.AreEqual(span, sum.Subtract(new TimeCodeSpan(frames: 20)));
        }

        [Test]
        public void TimeCodeSpanCompareAcrossRatesThrows()
        {
            Assert.Throws<ArgumentException>(() => { var less = new TimeCodeSpan(1, frameRate: FrameRate.PAL) < new TimeCodeSpan(2, frameRate: FrameRate.NTSC); });
        }

        /// <summary>
        /// PAL frame 12 is 480 ms, so the full timecode and the millisecond count both map back to
        /// the same DateTime.
        /// </summary>
        [Test]
        public void TimeCodeHelperFullTimeCodeRoundTrip()
        {
            var dt = new DateTime(2020, 5, 3, 10, 5, 7, 480);

            string full = TimeCodeHelper.DateTimeToFullTimeCode(dt);

            Assert.AreEqual("2020-05-03 10:05:07:12", full);
            Assert.AreEqual(dt, TimeCodeHelper.FullTimeCodeToDateTime(full));
            Assert.AreEqual(TimeCodeHelper.DateTimeToMs(dt), TimeCodeHelper.FullTimeCodeToMs(full));
            Assert.AreEqual(full, TimeCodeHelper.MsToFullTimeCode(TimeCodeHelper.DateTimeToMs(dt)));
        }

        /// <summary>
        /// NTSC and NTSCJ milliseconds are cut and then raised by 1, and BNM back to frames undoes
        /// it.
        /// </summary>
        [Test]
        public void TimeCodeHelperNtscFrameToMsAddsOne()
        {
            Assert.AreEqual(334, TimeCodeHelper.FrameToMs(10, VideoStandard.NTSC));
            Assert.AreEqual(334, TimeCodeHelper.FrameToMs(10, VideoStandard.NTSCJ));
            Assert.AreEqual(10, TimeCodeHelper.BnmToFrame(TimeCodeHelper.FrameToBnm(10, VideoStandard.NTSC), VideoStandard.NTSC));
        }
    }
}
