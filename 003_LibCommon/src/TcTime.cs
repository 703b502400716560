/*
 * An immutable timecode made of hour, minute, second, frame, a parity (field) flag and a frame
 * rate, which can be parsed, formatted, compared and converted to a field count. Equality compares
 * all six values. Ordering compares to the second through a DateTime built on DateTime.MinValue's
 * date, then by frame, then by parity, and only between equal frame rates.
 */
using System;
using System.Globalization;
using Lib.AppLog;

namespace Lib.Common {
  public struct TcTime : IEquatable<TcTime> {
    public TcTime(FrameRate frameRate = FrameRate.PAL, int hour = 0, int minute = 0, int second = 0, int frame = 0, bool parity = false) :this() {
      _frameRate = frameRate;
      _hour = hour;
      _minute = minute;
      _second = second;
      _frame = frame;
      _parity = parity;
    }

    /// <summary>
    /// Keeps only hour, minute and second. Frame and parity stay 0 and false, and the milliseconds
    /// are dropped.
    /// </summary>
    public TcTime(DateTime dt,FrameRate frame = FrameRate.PAL)
      : this() {
      _frameRate = frame;
      _hour = dt.Hour;
      _minute = dt.Minute;
      _second = dt.Second;
    }

    public int Hour {
      get { return _hour; }
    }

    public int Minute {
      get { return _minute; }
    }

    public int Second {
      get { return _second; }
    }

    public int Frame {
      get { return _frame; }
    }

    public bool Parity {
      get { return _parity; }
    }

    public FrameRate FrameRate {
      get { return _frameRate; }
    }

    public long ToTotalFields() {
      // Counts fields from the start of DateTime.MinValue's date at this timecode's frame rate.
      return TimeCodeAssistant.GetTotalFiledsForTimeCode(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, Hour, Minute, Second, Frame, Parity, _frameRate);
    }

    public bool Equals(TcTime other) {
      return Hour == other.Hour && Minute == other.Minute && Second == other.Second && Frame == other.Frame
             && FrameRate == other.FrameRate && Parity == other.Parity;
    }

    public override int GetHashCode() {
      unchecked {
        int result = Hour;
        result = (result * 397) ^ Minute;
        result = (result * 397) ^ Second;
        result = (result * 397) ^ Frame;
        result = (result * 397) ^ (int)FrameRate;
        result = (result * 397) ^ Parity.GetHashCode();
        return result;
      }
    }

    public string ToTimeString() {
      string result = String.Format("{0}:{1}:{2}:{3}",
        Hour.ToString("D2", NumberFormatInfo.InvariantInfo),
        Minute.ToString("D2", NumberFormatInfo.InvariantInfo),
        Second.ToString("D2", NumberFormatInfo.InvariantInfo),
        Frame.ToString("D2", NumberFormatInfo.InvariantInfo));
      return result;
    }

    public static TcTime Parse(string s,FrameRate frameRate ) {
      char splitChar;
      // A ';' anywhere selects drop-frame notation. The frame is the two characters after the last
      // separator. Example: "01:02:03;04" gives the time "01:02:03" and frame 4.
      if (s.IndexOf(";",StringComparison.Ordinal) != -1) {
        splitChar = ';';
      }
      else {
        splitChar = ':';
      }
      string date = s.Substring(0, s.LastIndexOf(splitChar));
      string frame = s.Substring(s.LastIndexOf(splitChar) + 1, 2);
      DateTime dt = DateTime.Parse(date);
      int frm = int.Parse(frame);
      // Any '.' in the string sets parity, which matches the trailing dot that ToString writes.
      bool parity = s.LastIndexOf('.') != -1;

      return new TcTime(frameRate, dt.Hour, dt.Minute, dt.Second, frm, parity);
    }

    private static readonly LogWraper _log = new LogWraper("TcTime", true);
    public static TcTime ParseWithoutException(string s, FrameRate frameRate) {
      try {
        return Parse(s, frameRate);
      }
      catch (Exception e) {
        _log.Error("ParseWithoutException failed, s:" + s, e);
        // The fallback is the default struct, with all fields zero and parity false. Its frame
        // rate is the enum's zero value.
        return new TcTime();
      }

    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is TcTime && Equals((TcTime)obj);
    }

    public string ToStringWithoutParity() {
      return ToString(false);
    }

    public override string ToString() {
      return ToString(true);
    }

    private string ToString(bool hasParity) {
      string format;
      // NTSCDrop separates the frames with ';', and every other rate uses ':'.
      if (_frameRate == FrameRate.NTSCDrop) format = "{0}:{1}:{2};{3}";
      else format = "{0}:{1}:{2}:{3}";
      string result = string.Format(format,
       Hour.ToString("D2", NumberFormatInfo.InvariantInfo),
        Minute.ToString("D2", NumberFormatInfo.InvariantInfo),
        Second.ToString("D2", NumberFormatInfo.InvariantInfo),
        Frame.ToString("D2", NumberFormatInfo.InvariantInfo));
      if (Parity && hasParity) result += ".";

      return result;
    }

    private DateTime GetDateTimeAccurateToSecond() {
      // Throws if Hour, Minute or Second is outside the ranges DateTime accepts, because the
      // constructors do not check them.
      return new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, Hour, Minute, Second);
    }

    /// <summary>
    /// 丢帧的时候，（FF/DD<9帧）调整为合法值0或1
    /// </summary>
    /// <returns></returns>
    public TcTime FormatTimeCode() {
      if (_frameRate != FrameRate.NTSCDrop) return this;
      // Only drop-frame minutes that are not multiples of ten skip frames 0 and 1 at second 0.
      // Example: 01:01:00;00 becomes 01:01:00;02, and 01:10:00;00 stays unchanged.
      if (Minute % 10 == 0) return this;
      if (Second != 0) return this;
      if (Frame == 0 || Frame == 1) return new TcTime(_frameRate, Hour, Minute, Second, 2, Parity);
      return this;
    }

    public TcTime ClearParity() {
      return new TcTime(_frameRate, Hour, Minute, Second, Frame, false);
    }

    public static bool operator ==(TcTime t1, TcTime t2) {
      return t1.Equals(t2);
    }

    public static bool operator !=(TcTime t1, TcTime t2) {
      return !t1.Equals(t2);
    }

    public static bool operator <(TcTime t1, TcTime t2) {
      // Mixing frame rates throws, but == and != simply return false.
      if (t1.FrameRate != t2.FrameRate)
        throw new ArgumentException(string.Format("Diffierent FrameRate, {0}, {1}", t1.FrameRate, t2.FrameRate));
      DateTime dt1 = t1.GetDateTimeAccurateToSecond();
      DateTime dt2 = t2.GetDateTimeAccurateToSecond();
      if (dt1 == dt2) {
        if (t1.Frame == t2.Frame) {
          // With equal seconds and frames, parity set counts as later, so (f, false) < (f, true).
          if (!t1.Parity && t2.Parity) return true;
          return false;
        }
        return t1.Frame < t2.Frame;
      }
      return dt1 < dt2;
    }

    public static bool operator >(TcTime t1, TcTime t2) {
      if (t1.FrameRate != t2.FrameRate)
        throw new ArgumentException(string.Format("Diffierent FrameRate, {0}, {1}", t1.FrameRate, t2.FrameRate));
      DateTime dt1 = t1.GetDateTimeAccurateToSecond();
      DateTime dt2 = t2.GetDateTimeAccurateToSecond();
      if (dt1 == dt2) {
        if (t1.Frame == t2.Frame) {
          if (t1.Parity && !t2.Parity) return true;
          return false;
        }
        return t1.Frame > t2.Frame;
      }
      return dt1 > dt2;
    }

    public static bool operator >=(TcTime t1, TcTime t2) {
      if (t1 > t2 || t1 == t2) return true;
      return false;
    }

    public static bool operator <=(TcTime t1, TcTime t2) {
      if (t1 < t2 || t1 == t2) return true;
      return false;
    }

    private readonly int _frame;
    private readonly int _hour;
    private readonly int _minute;
    private readonly bool _parity;
    private readonly int _second;
    private readonly FrameRate _frameRate;
  }
}
