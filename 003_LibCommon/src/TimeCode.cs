/*
 * Immutable value holding a calendar date, a time of day to the second, a frame number, a
 * field-parity flag and a frame rate. TimeCodeAssistant converts it to and from an absolute field
 * count. It is written as "yyyy-MM-dd HH:mm:ss:ff", with ';' before the frame for NTSCDrop and a
 * trailing '.' for odd parity, and Parse reads that form back. Values order by date-time, then
 * frame, then parity. A stored year, month or day of 0, as in default(TimeCode), reads as 1, so
 * the default still maps to a valid DateTime.
 */
using System;
using System.Globalization;

namespace Lib.Common
{
    public struct TimeCode : IEquatable<TimeCode>
    {
        /// <summary>
        /// Only ParseWithoutException writes to this log, when parsing fails.
        /// </summary>
        private static readonly Lib.AppLog.LogWraper _log = new Lib.AppLog.LogWraper("TimeCode", true);

        private readonly int _day;
        private readonly int _frame;
        private readonly int _hour;
        private readonly int _minute;
        private readonly int _month;
        private readonly bool _parity;
        private readonly int _second;
        private readonly int _year;
        private readonly FrameRate _frameRate;

        /// <summary>
        /// No check is made here; an invalid date such as month 13 is stored and only fails later,
        /// when a DateTime is built from it (ToTotalFields, comparisons, ToDateTimeWhitoutFrame).
        /// </summary>
        public TimeCode(
            FrameRate frameRate = FrameRate.PAL,
            int year = 1, int month = 1, int day = 1,
            int hour = 0, int minute = 0, int second = 0,
            int frame = 0, bool parity = false)
            : this()
        {
            _frameRate = frameRate;

            _year = year;
            _month = month;
            _day = day;
            _hour = hour;
            _minute = minute;
            _second = second;
            _frame = frame;
            _parity = parity;
        }

        /// <summary>
        /// Sub-second precision is dropped; frame is 0 and parity false.
        /// </summary>
        public TimeCode(DateTime dt, FrameRate frame = FrameRate.PAL)
            : this()
        {
            _frameRate = frame;

            _year = dt.Year;
            _month = dt.Month;
            _day = dt.Day;
            _hour = dt.Hour;
            _minute = dt.Minute;
            _second = dt.Second;
        }

        public int Year
        {
            // Equality, hashing and formatting all go through these getters, so a stored 0 and a
            // stored 1 compare as equal.
            get { return _year == 0 ? 1 : _year; }
        }

        public int Month
        {
            get { return _month == 0 ? 1 : _month; }
        }

        public int Day
        {
            get { return _day == 0 ? 1 : _day; }
        }

        public int Hour
        {
            get { return _hour; }
        }

        public int Minute
        {
            get { return _minute; }
        }

        public int Second
        {
            get { return _second; }
        }

        public int Frame
        {
            get { return _frame; }
        }

        public bool Parity
        {
            get { return _parity; }
        }

        public FrameRate FrameRate
        {
            get { return _frameRate; }
        }


        public long ToTotalFields()
        {
            return TimeCodeAssistant.GetTotalFiledsForTimeCode(Year, Month, Day, Hour, Minute, Second, Frame, Parity, _frameRate);
        }

        public static TimeCode FromTotalFields(long fields, FrameRate frameRate)
        {
            // Example, PAL with 5 fields: 2 frames is 0.08 s, truncated to 0001-01-01 00:00:00;
            // the frame is 2 % 25 = 2 and the parity is 5 % 2 = 1, so true.
            var dt = TimeCodeAssistant.GetDateTimeAccurateToSecond(fields, frameRate);
            int frame = TimeCodeAssistant.GetFrame(fields, frameRate);

            bool parity = TimeCodeAssistant.GetParity(fields);

            return new TimeCode(frameRate, dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, frame, parity);
        }

        #region IEquatable<TimeCode> 成员

        public bool Equals(TimeCode other)
        {
            // The frame rate is part of identity, so equal clock values at different rates are not
            // equal.
            return Year == other.Year && Month == other.Month && Day == other.Day && Hour == other.Hour && Minute == other.Minute && Second == other.Second && Frame == other.Frame && FrameRate == other.FrameRate && Parity == other.Parity;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same normalized getters that Equals compares, so equal values always
                // hash alike.
                int hashCode = Year;
                hashCode = (hashCode * 397) ^ Month;
                hashCode = (hashCode * 397) ^ Day;
                hashCode = (hashCode * 397) ^ Hour;
                hashCode = (hashCode * 397) ^ Minute;
                hashCode = (hashCode * 397) ^ Second;
                hashCode = (hashCode * 397) ^ Frame;
                hashCode = (hashCode * 397) ^ (int)FrameRate;
                hashCode = (hashCode * 397) ^ Parity.GetHashCode();
                return hashCode;
            }
        }

        public TimeDate ToTimeDate()
        {
            return new TimeDate(Year, Month, Day);
        }

        public DateTime ToDateTimeWhitoutFrame()
        {
            return new DateTime(Year, Month, Day, Hour, Minute, Second);
        }

        public string ToStringWithoutDateMax24Hour(bool hasParity = false)
        {
            // Only NTSCDrop gets ';' before the frame; every other rate uses ':'.
            string format = _frameRate == FrameRate.NTSCDrop ? "{0}:{1}:{2};{3}" : "{0}:{1}:{2}:{3}";
            string str = string.Format(format, Hour.ToString("D2", NumberFormatInfo.InvariantInfo),
                                       Minute.ToString("D2", NumberFormatInfo.InvariantInfo),
                                       Second.ToString("D2", NumberFormatInfo.InvariantInfo),
                                       Frame.ToString("D2", NumberFormatInfo.InvariantInfo));
            // The '.' marker needs both odd parity and a caller who asks for it.
            if (Parity && hasParity)
                str += ".";

            return str;
        }

        public string ToDateString()
        {
            string str = string.Format("{0}-{1}-{2}", Year.ToString("D4", NumberFormatInfo.InvariantInfo),
                                       Month.ToString("D2", NumberFormatInfo.InvariantInfo),
                                       Day.ToString("D2", NumberFormatInfo.InvariantInfo));
            return str;
        }

        public static TimeCode Parse(string s, FrameRate frameRate)
        {
            char splitter;

            //以';'结尾(分隔符)
            if (s.IndexOf(";", StringComparison.Ordinal) != -1)
            {
                splitter = ';';
            }
            else
            {
                splitter = ':';
            }

            // Everything before the last splitter is handed to DateTime.Parse. With splitter ':',
            // "2001-02-03 10:20:30:12." gives "2001-02-03 10:20:30" and frame text "12".
            string dateTimeText = s.Substring(0, s.LastIndexOf(splitter));
            // Exactly two characters are read after the splitter, so a one-digit frame must be
            // zero-padded; if fewer than two characters follow, Substring throws.
            string frameText = s.Substring(s.LastIndexOf(splitter) + 1, 2);

            // DateTime.Parse uses the current culture, and time-only text takes today's date.
            var dt = DateTime.Parse(dateTimeText);
            var frame = int.Parse(frameText);

            // Parity is set by a '.' anywhere in the text, not only a trailing one.
            bool parity = (s.LastIndexOf('.') != -1);

            return new TimeCode(frameRate, dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, frame, parity);
        }

        public static TimeCode ParseWithoutException(string s, FrameRate frameRate)
        {
            try
            {
                return Parse(s, frameRate);
            }
            catch (Exception ex)
            {
                _log.Error("ParseWithoutException failed, s:" + s, ex);
                // Any parse failure gives the default TimeCode, whose date reads as 0001-01-01 and
                // whose time and frame are zero.
                return new TimeCode();
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is TimeCode && Equals((TimeCode)obj);
        }

        public string ToStringWithoutParity()
        {
            return ToString(false);
        }

        public override string ToString()
        {
            return ToString(true);
        }

        private string ToString(bool hasParity)
        {
            string str = string.Format("{0}-{1}-{2} {3}",
                                       Year.ToString("D4", NumberFormatInfo.InvariantInfo),
                                       Month.ToString("D2", NumberFormatInfo.InvariantInfo),
                                       Day.ToString("D2", NumberFormatInfo.InvariantInfo),
                                       ToStringWithoutDateMax24Hour(hasParity));
            return str;
        }

        #endregion

        /// <summary>
        /// Drops the frame and parity so that the comparison operators can compare whole seconds
        /// first.
        /// </summary>
        private DateTime GetDateTimeAccurateToSecond()
        {
            return new DateTime(Year, Month, Day, Hour, Minute, Second);
        }

        /// <summary>
        /// Moves frame 0 or 1 to frame 2 at second 0 of any minute not divisible by 10, which are
        /// the labels drop-frame numbering skips. NTSCDrop 10:01:00;00 becomes 10:01:00;02, while
        /// 10:10:00;00 is unchanged.
        /// </summary>
        public TimeCode FormatTimeCode()
        {
            if (_frameRate != FrameRate.NTSCDrop)
                return this;
            if (Minute % 10 == 0)
                return this;
            if (Second != 0)
                return this;
            if (Frame == 0 || Frame == 1)
                return new TimeCode(_frameRate, Year, Month, Day, Hour, Minute, Second, 2, Parity);
            return this;
        }

        public TimeCode ClearParity()
        {
            return new TimeCode(_frameRate, Year, Month, Day, Hour, Minute, Second, Frame, false);
        }

        public static bool operator ==(TimeCode t1, TimeCode t2)
        {
            return t1.Equals(t2);
        }

        public static bool operator !=(TimeCode t1, TimeCode t2)
        {
            return !t1.Equals(t2);
        }

        /// <summary>
        /// Comparing different frame rates throws. Otherwise the order is whole seconds first, then
        /// frame, then parity, with false before true.
        /// </summary>
        public static bool operator <(TimeCode t1, TimeCode t2)
        {
            if (t1.FrameRate != t2.FrameRate)
                throw new ArgumentException(string.Format("Diffierent FrameRate, {0}, {1}", t1.FrameRate, t2.FrameRate));

            var dt1 = t1.GetDateTimeAccurateToSecond();
            var dt2 = t2.GetDateTimeAccurateToSecond();

            if (dt1 == dt2)
            {
                if (t1.Frame == t2.Frame)
                {
                    if (!t1.Parity && t2.Parity)
                        return true;
                    return false;
                }
                return t1.Frame < t2.Frame;
            }
            return dt1 < dt2;
        }

        public static bool operator >(TimeCode t1, TimeCode t2)
        {
            if (t1.FrameRate != t2.FrameRate)
                throw new ArgumentException(string.Format("Diffierent FrameRate, {0}, {1}", t1.FrameRate, t2.FrameRate));

            var dt1 = t1.GetDateTimeAccurateToSecond();
            var dt2 = t2.GetDateTimeAccurateToSecond();

            if (dt1 == dt2)
            {
                if (t1.Frame == t2.Frame)
                {
                    if (t1.Parity && !t2.Parity)
                        return true;
                    return false;
                }
                return t1.Frame > t2.Frame;
            }
            return dt1 > dt2;
        }

        public static bool operator >=(TimeCode t1, TimeCode t2)
        {
            // Since > runs first, a frame-rate mismatch throws here even though == alone would
            // just return false.
            if (t1 > t2 || t1 == t2)
                return true;
            return false;
        }

        public static bool operator <=(TimeCode t1, TimeCode t2)
        {
            if (t1 < t2 || t1 == t2)
                return true;
            return false;
        }

    }
}
