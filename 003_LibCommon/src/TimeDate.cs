/*
 * Date-only value of year, month and day. Stored zeros read as 1, so default(TimeDate) behaves as
 * 0001-01-01. Ordering, subtraction and day arithmetic all go through a DateTime at midnight,
 * while equality compares the three normalized parts directly.
 */
using System;

namespace Lib.Common
{
    public struct TimeDate : IEquatable<TimeDate>, IComparable, IComparable<TimeDate>
    {
        private int _day;
        private int _month;

        private int _year;

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is TimeDate && Equals((TimeDate)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Year;
                hashCode = (hashCode * 397) ^ Month;
                hashCode = (hashCode * 397) ^ Day;
                return hashCode;
            }
        }

        /// <summary>
        /// A null or non-TimeDate argument returns 1, so it sorts before this value.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is TimeDate)
            {
                var ts = (TimeDate)obj;
                if (this > ts)
                    return 1;
                if (this == ts)
                    return 0;
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Parts are not checked here; an impossible date such as month 13 is stored and throws
        /// only when a DateTime is built from it, for example in comparisons, ToString or AddDays.
        /// </summary>
        public TimeDate(int year = 1, int month = 1, int day = 1)
            : this()
        {
            Year = year;
            Month = month;
            Day = day;
        }

        public TimeDate(DateTime dt)
            : this()
        {
            Year = dt.Year;
            Month = dt.Month;
            Day = dt.Day;
        }

        public int Year
        {
            get { return (_year == 0) ? 1 : _year; }
            private set { _year = value; }
        }

        public int Month
        {
            get { return (_month == 0) ? 1 : _month; }
            private set { _month = value; }
        }

        public int Day
        {
            get { return (_day == 0) ? 1 : _day; }
            private set { _day = value; }
        }

        public DayOfWeek DayOfWeek
        {
            get { return ToDateTimeBegin().DayOfWeek; }
        }

        public DateTime ToDateTimeBegin()
        {
            return new DateTime(Year, Month, Day);
        }

        public DateTime ToDateTimeEnd()
        {
            // This is the exclusive end of the day: for 31 December it returns midnight on 1
            // January of the next year.
            return ToDateTimeBegin().AddDays(1);
        }

        public TimeDate AddDays(int days)
        {
            DateTime dtNew = new DateTime(Year, Month, Day);
            // DateTime handles month and year rollover; stepping past its range throws.
            dtNew = dtNew.AddDays(days);
            return new TimeDate(dtNew.Year, dtNew.Month, dtNew.Day);
        }

        public int CompareTo(TimeDate other)
        {
            if (this > other)
                return 1;
            if (this == other)
                return 0;
            return -1;
        }

        public override string ToString()
        {
            DateTime dt = new DateTime(Year, Month, Day);
            // The short date pattern of the current culture, so the text differs between cultures.
            return dt.ToShortDateString();
        }

        #region IEquatable<TimeDate> 成员

        public bool Equals(TimeDate other)
        {
            return Year == other.Year && Month == other.Month && Day == other.Day;
        }

        public static TimeSpan operator -(TimeDate t1, TimeDate t2)
        {
            // Both sides are midnights, so the result is always a whole number of days and is
            // negative when t1 is earlier.
            return t1.ToDateTimeBegin() - t2.ToDateTimeBegin();
        }

        public static bool operator ==(TimeDate t1, TimeDate t2)
        {
            return t1.Equals(t2);
        }

        public static bool operator !=(TimeDate t1, TimeDate t2)
        {
            return !t1.Equals(t2);
        }

        public static bool operator <(TimeDate t1, TimeDate t2)
        {
            var dt1 = t1.GetDateTimeAccurateToDay();
            var dt2 = t2.GetDateTimeAccurateToDay();
            return dt1 < dt2;
        }

        static public bool operator >(TimeDate t1, TimeDate t2)
        {
            var dt1 = t1.GetDateTimeAccurateToDay();
            var dt2 = t2.GetDateTimeAccurateToDay();
            return dt1 > dt2;
        }

        public static bool operator >=(TimeDate t1, TimeDate t2)
        {
            if (t1 > t2 || t1 == t2)
                return true;
            return false;
        }

        public static bool operator <=(TimeDate t1, TimeDate t2)
        {
            if (t1 < t2 || t1 == t2)
                return true;
            return false;
        }

        private DateTime GetDateTimeAccurateToDay()
        {
            return new DateTime(Year, Month, Day);
        }
        #endregion
    }
}
