/*
 * Duration stored as one signed field count plus a frame rate. Hours, minutes, seconds, frames and
 * parity are all derived on read through TimeCodeAssistant, so any field count is a valid state.
 * The arithmetic methods return new spans that keep this span's rate. Equality compares rate and
 * count without throwing, while the ordering operators throw on a rate mismatch.
 */
using System;
using System.Globalization;

namespace Lib.Common
{
    [Serializable]
    public struct TimeCodeSpan : IEquatable<TimeCodeSpan>
    {
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is TimeCodeSpan && Equals((TimeCodeSpan)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same two members as Equals, so equal spans hash alike.
                return ((int)FrameRate * 397) ^ TotalFields.GetHashCode();
            }
        }

        public TimeCodeSpan(int hours = 0, int minutes = 0, int seconds = 0, int frames = 0, bool parity = false,
                            FrameRate frameRate = FrameRate.PAL) : this()
        {
            FrameRate = frameRate;
            // PAL example with 1 s, 5 frames and parity true: 25 + 5 = 30 frames, doubled is 60,
            // plus 1 is 61 fields.
            TotalFields = GetTotalFiledsForTimeCodeSpan(hours, minutes, seconds, frames, parity, frameRate);
        }

        public TimeCodeSpan(long fields, FrameRate frameRate)
            : this()
        {
            FrameRate = frameRate;
            TotalFields = fields;
        }

        public int Days
        {
            get { return GetTimeSpanAccurateToSecond().Days; }
        }

        public int Hours
        {
            // This is the hour-of-day part, 0–23, so a 25-hour span reports 1 here and in
            // ToString; the whole days go to Days.
            get { return GetTimeSpanAccurateToSecond().Hours; }
        }

        public int Minutes
        {
            get { return GetTimeSpanAccurateToSecond().Minutes; }
        }

        public int Seconds
        {
            get { return GetTimeSpanAccurateToSecond().Seconds; }
        }

        public int Frames
        {
            // Frame within the current second, taken from the stored count, never from the
            // truncated TimeSpan.
            get { return TimeCodeAssistant.GetFrame(TotalFields, FrameRate); }
        }

        public bool Parity
        {
            get { return TimeCodeAssistant.GetParity(TotalFields); }
        }

        public FrameRate FrameRate { get; private set; }

        public double TotalHours
        {
            get { return GetTimeSpanAccurateToSecond().TotalHours; }
        }

        public double TotalMinutes
        {
            get { return GetTimeSpanAccurateToSecond().TotalMinutes; }
        }

        public double TotalSeconds
        {
            get { return GetTimeSpanAccurateToSecond().TotalSeconds; }
        }

        public double TotalFrames
        {
            // An odd field count gives a half frame, for example 61 fields is 30.5.
            get { return TotalFields / 2.0; }
        }

        /// <summary>
        /// Publicly settable, unlike FrameRate, so a caller can change the count of a span in
        /// place.
        /// </summary>
        public long TotalFields { get; set; }

        #region IEquatable<TimeCodeSpan> 成员

        public bool Equals(TimeCodeSpan other)
        {
            return FrameRate == other.FrameRate && TotalFields.Equals(other.TotalFields);
        }

        #endregion

        public TimeCodeSpan AddFrames(long frames)
        {
            // Frames are doubled into fields, so AddFrames(3) adds 6 fields.
            var fields = frames * 2;
            return AddFields(fields);
        }

        public TimeCodeSpan SubtractFrames(long frames)
        {
            return AddFrames(-frames);
        }

        public TimeCodeSpan AddFields(long fileds)
        {
            var f = TotalFields + fileds;

            // The result keeps this span's FrameRate whatever rate the added amount came from.
            return new TimeCodeSpan(f, FrameRate);
        }

        public TimeCodeSpan SubtractFileds(long fileds)
        {
            return AddFields(-fileds);
        }

        public TimeCodeSpan Add(TimeCodeSpan timeCodeSpan)
        {
            // The other span's FrameRate is ignored; its raw field count is added as it stands.
            return AddFields(timeCodeSpan.TotalFields);
        }

        public TimeCodeSpan Subtract(TimeCodeSpan timeCodeSpan)
        {
            return AddFields(-timeCodeSpan.TotalFields);
        }

        private static long GetTotalFiledsForTimeCodeSpan(int hours, int minutes, int seconds, int frames, bool parity,
                                                  FrameRate frameRate)
        {
            var ts = new TimeSpan(hours, minutes, seconds);
            // TimeSpan carries hour and minute overflow, so 90 minutes is counted as 5400 s; the
            // seconds become frames at the span's rate.
            long fileds = TimeCodeAssistant.GetFramesFromSeconds((long)ts.TotalSeconds, frameRate);
            // The frames argument is counted in frames and doubled with the rest, unlike the
            // parity bit added after doubling.
            fileds += frames;

            var totalFields = fileds * 2;

            totalFields += (parity) ? 1 : 0;

            return totalFields;
        }

        public TimeSpan GetTimeSpanAccurateToSecond()
        {
            var seconds = TimeCodeAssistant.GetTotalSeconds(TotalFields, FrameRate);
            // Truncation toward zero means a negative span smaller than one second reads as zero
            // seconds.
            return new TimeSpan(0, 0, 0, (int)seconds);
        }

        public override string ToString()
        {
            return ToString(true);
        }

        public string ToString(bool hasParity)
        {
            // NTSCDrop uses ';' before the frame; every other rate uses ':'.
            string frameSeparator = FrameRate == FrameRate.NTSCDrop ? ";" : ":";

            var str = string.Format("{0}:{1}:{2}{3}{4}",
                                    Hours.ToString("D2", NumberFormatInfo.InvariantInfo),
                                    Minutes.ToString("D2", NumberFormatInfo.InvariantInfo),
                                    Seconds.ToString("D2", NumberFormatInfo.InvariantInfo),
                                    frameSeparator,
                                    Frames.ToString("D2", NumberFormatInfo.InvariantInfo));
            if (Parity && hasParity)
                str += ".";

            return str;
        }

        public static bool operator ==(TimeCodeSpan t1, TimeCodeSpan t2)
        {
            return t1.Equals(t2);
        }

        public static bool operator !=(TimeCodeSpan t1, TimeCodeSpan t2)
        {
            return !t1.Equals(t2);
        }

        public static bool operator <(TimeCodeSpan t1, TimeCodeSpan t2)
        {
            // Only rates are checked here; the == operator with a different rate just returns
            // false.
            if (t1.FrameRate != t2.FrameRate)
            {
                throw new ArgumentException(
                    string.Format(
                        "operator < failed, VideoFormat, VideoStandard is not macthed. t1.VideoStandard:{0}, t2.VideoStandard:{1}.",
                        t1.FrameRate, t2.FrameRate));
            }
            return t1.TotalFields < t2.TotalFields;
        }

        public static bool operator >(TimeCodeSpan t1, TimeCodeSpan t2)
        {
            if (t1.FrameRate != t2.FrameRate)
            {
                throw new ArgumentException(
                    string.Format(
                        "operator > failed, VideoFormat, VideoStandard is not macthed. t1.VideoStandard:{0}, t2.VideoStandard:{1}.",
                        t1.FrameRate, t2.FrameRate));
            }
            return t1.TotalFields > t2.TotalFields;
        }

        public static bool operator >=(TimeCodeSpan t1, TimeCodeSpan t2)
        {
            // Because > runs first, a rate mismatch throws here before == is reached.
            if (t1 > t2 || t1 == t2)
                return true;
            return false;
        }

        public static bool operator <=(TimeCodeSpan t1, TimeCodeSpan t2)
        {
            if (t1 < t2 || t1 == t2)
                return true;
            return false;
        }
    }
}
