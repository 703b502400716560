using System;
using System.Globalization;

namespace Lib.Common {
  /// <summary>
  /// 时间码处理类
  /// </summary>
  public static class TimeCodeHelper {
    /// <summary>
    /// Pal视频标准下，1帧=40ms
    /// </summary>
    public const ushort PALOneKeyFarmeMs = 40;

    /// <summary>
    /// 1小时对应的毫秒数
    /// </summary>
    public const long OneHoursMs = 3600000;

    /// <summary>
    /// NTSC视频标准下，1帧=33.3667000333667ms
    /// </summary>
    public const double NTSCOneKeyFarmeMs = 33.3667000333667;

    /// <summary>
    /// 返回每秒最大的帧数,PAL=24 NTSC=29
    /// </summary>
    /// <param name="videoStandard">视频标准</param>
    /// <returns>每秒最大的帧数</returns>
    public static int GetMaxFrameOneSecond(VideoStandard videoStandard) {
      // Returns the highest frame index within one second, counting from 0. PAL has 1000/40 = 25
      // frames, so 24. NTSC and NTSCJ have about 29.97 frames, so 29.
      if (videoStandard == VideoStandard.PAL) {
        return 24;
      }
      else if (videoStandard == VideoStandard.NTSC || videoStandard == VideoStandard.NTSCJ) {
        return 29;
      }
      else {
        throw new ArgumentOutOfRangeException("videoStandard");
      }
    }

    /// <summary>
    /// 帧值转换为毫秒数
    /// </summary>
    /// <param name="frame">给定的帧值</param>
    /// <param name="videoStandard">视频标准</param>
    /// <returns>毫秒数</returns>
    public static long FrameToMs(double frame, VideoStandard videoStandard = VideoStandard.PAL) {
      // Example: PAL frame 10 gives 400 ms. NTSC frame 10 gives 333.667, which FormatMs turns into
      // 334.
      double ms = GetOneKeyFrameMS(videoStandard) * frame;
      return FormatMs(ms, videoStandard);
    }

    /// <summary>
    /// 帧值转换为BNM毫秒数
    /// </summary>
    /// <param name="frame">给定的帧值</param>
    /// <param name="videoStandard">视频标准</param>
    /// <returns>BNM毫秒数</returns>
    public static long FrameToBnm(long frame, VideoStandard videoStandard = VideoStandard.PAL) {
      // BNM is whole milliseconds times 100000, so any fraction of a millisecond is already gone.
      // Example: PAL frame 1 gives 40 ms, which gives 4,000,000.
      long ms = FrameToMs(frame, videoStandard);
      return ms * 100000;
    }

    /// <summary>
    /// BNM毫秒数转换为帧值
    /// </summary>
    /// <param name="bnm">给定的bnm时间</param>
    /// <param name="videoStandard">视频标准</param>
    /// <returns>帧数</returns>
    public static long BnmToFrame(long bnm, VideoStandard videoStandard = VideoStandard.PAL) {
      // Integer division drops anything below 100000 units before the frame is truncated. Round
      // trip for NTSC frame 10: 33,400,000 gives 334 ms, which gives 10.
      long ms = bnm / 100000;
      return MsToFrame(ms, videoStandard);
    }

    /// <summary>
    /// 毫秒数转换为帧值
    /// </summary>
    /// <param name="ms">给定的毫秒数</param>
    /// <param name="videoStandard">视频标准</param>
    /// <returns>帧值</returns>
    public static long MsToFrame(double ms, VideoStandard videoStandard = VideoStandard.PAL) {
      // Truncates toward zero. Example: 79 ms in PAL gives frame 1.
      return (long)(ms / GetOneKeyFrameMS(videoStandard));
    }

    /// <summary>
    /// 返回1帧对应的毫秒数
    /// </summary>
    /// <param name="videoStandard">视频标准</param>
    public static double GetOneKeyFrameMS(VideoStandard videoStandard = VideoStandard.PAL) {
      // NTSCJ shares the NTSC frame length. Any other standard throws.
      if (videoStandard == VideoStandard.PAL) {
        return PALOneKeyFarmeMs;
      }
      else if (videoStandard == VideoStandard.NTSC || videoStandard == VideoStandard.NTSCJ) {
        return NTSCOneKeyFarmeMs;
      }
      else {
        throw new ArgumentOutOfRangeException("videoStandard");
      }
    }

    /// <summary>
    /// 全时间码转换为毫秒数
    /// </summary>
    /// <param name="fullTimeCode">全时间码值</param>
    /// <param name="videoStandard">视频标准</param>
    /// <returns>毫秒数</returns>
    public static long FullTimeCodeToMs(string fullTimeCode, VideoStandard videoStandard = VideoStandard.PAL) {
      // Null or empty gives 0. Expected form is "yyyy-MM-dd HH:mm:ss:FF". Text with no ':' or
      // fewer than two characters after the last ':' throws. The result counts milliseconds from
      // DateTime.MinValue. The frame part skips FormatMs, so NTSC here lacks the +1 that
      // FullTimeCodeToDateTime adds.
      if (string.IsNullOrEmpty(fullTimeCode))
        return 0;

      string date = fullTimeCode.Substring(0, fullTimeCode.LastIndexOf(':'));
      string frame = fullTimeCode.Substring(fullTimeCode.LastIndexOf(':') + 1, 2);

      DateTime dt;
      // The date part is parsed with the current culture. An unparsable date gives 0, but an
      // unparsable frame makes double.Parse throw.
      return DateTime.TryParse(date, out dt) ? dt.AddMilliseconds(double.Parse(frame) * GetOneKeyFrameMS(videoStandard)).Ticks / 10000 : 0;
    }

    /// <summary>
    /// 全时间码转换为DateTime
    /// </summary>
    /// <param name="fullTimeCode">全时间码值</param>
    /// <param name="videoStandard">视频标准</param>
    /// <returns>DateTime</returns>
    public static DateTime FullTimeCodeToDateTime(string fullTimeCode, VideoStandard videoStandard = VideoStandard.PAL) {
      if (string.IsNullOrEmpty(fullTimeCode))
        return DateTime.MinValue;

      string date = fullTimeCode.Substring(0, fullTimeCode.LastIndexOf(':'));
      string frame = fullTimeCode.Substring(fullTimeCode.LastIndexOf(':') + 1, 2);

      DateTime dt;
      // Uses FrameToMs, so NTSC and NTSCJ add 1 ms.
      return DateTime.TryParse(date, out dt) ? dt.AddMilliseconds(FrameToMs(double.Parse(frame), videoStandard)) : DateTime.MinValue;
    }

    /// <summary>
    /// 毫秒数转换为全时间码
    /// </summary>
    /// <param name="ms">给定的毫秒数</param>
    /// <param name="videoStandard">视频标准</param>
    /// <returns>全时间码</returns>
    public static string MsToFullTimeCode(double ms, VideoStandard videoStandard = VideoStandard.PAL) {
      // ms counts from DateTime.MinValue, the same scale as DateTimeToMs. A negative value throws
      // in the DateTime constructor. The frame is truncated, e.g. 999 ms in PAL gives frame 24.
      // The ':' in the format string is the current culture's time separator.
      var tick = ms * 10000;
      var time = new DateTime((long)tick);
      string timeStr = time.ToString("yyyy-MM-dd HH:mm:ss");
      double frame = time.Millisecond / GetOneKeyFrameMS(videoStandard);
      string frameStr = ((long)frame).ToString("D2", NumberFormatInfo.InvariantInfo);
      timeStr = timeStr + ":" + frameStr;
      return timeStr;
    }

    /// <summary>
    /// 毫秒数转换为时间码(不包含年月日)
    /// </summary>
    /// <param name="ms">给定的毫秒数</param>
    /// <param name="videoStandard">视频标准</param>
    /// <returns>全时间码</returns>
    public static string MsToFullTimeCodeWithoutDate(double ms, VideoStandard videoStandard = VideoStandard.PAL) {
      // Zero or negative input gives all zeros. Hours do not wrap at 24. Example: 90,061,040 ms in
      // PAL gives "25:01:01:01". Past 99 hours the value is clamped to 99:59:59 plus the last
      // frame.
      if (ms <= 0)
        return "00:00:00:00";

      TimeSpan span = new TimeSpan((long)ms * 10000);
      int hour = (int)span.TotalHours;
      string minute = span.Minutes.ToString("D2", NumberFormatInfo.InvariantInfo);
      string second = span.Seconds.ToString("D2", NumberFormatInfo.InvariantInfo);
      string frame = MsToFrame(span.Milliseconds, videoStandard).ToString("D2", NumberFormatInfo.InvariantInfo);

      if (hour > 99) {
        hour = 99;
        minute = "59";
        second = "59";
        frame = GetMaxFrameOneSecond(videoStandard).ToString();
      }
      string timeStr = hour.ToString("D2", NumberFormatInfo.InvariantInfo) + ":" + minute + ":" + second + ":" + frame;
      return timeStr;
    }

    /// <summary>
    /// 毫秒数转换为时间码(不包含年月日，时的范围只是0~24)
    /// </summary>
    /// <param name="ms">给定的毫秒数</param>
    /// <param name="videoStandard">视频标准</param>
    /// <returns>全时间码</returns>
    public static string MsToFullTimeCodeWithoutDateMax24Hour(double ms, VideoStandard videoStandard = VideoStandard.PAL) {
      // Substring(11) drops "yyyy-MM-dd ", so days fall into the date and the hour stays within 0
      // to 23.
      return MsToFullTimeCode(ms, videoStandard).Substring(11);
    }

    /// <summary>
    /// 时间转换为全时间码
    /// </summary>
    /// <param name="dt">要转换的时间</param>
    /// <param name="videoStandard">视频标准</param>
    /// <returns>全时间码</returns>
    public static string DateTimeToFullTimeCode(DateTime dt, VideoStandard videoStandard = VideoStandard.PAL) {
      string timeStr = dt.ToString("yyyy-MM-dd HH:mm:ss");
      // Uses dt's fields as they are, with no time zone conversion.
      string frameStr = ((long)(dt.Millisecond / GetOneKeyFrameMS(videoStandard))).ToString("D2", NumberFormatInfo.InvariantInfo);
      timeStr = timeStr + ":" + frameStr;
      return timeStr;
    }

    /// <summary>
    /// 时间转换为毫秒数
    /// </summary>
    /// <param name="dt">要转换的时间</param>
    /// <returns>毫秒数</returns>
    public static long DateTimeToMs(DateTime dt) {
      // Milliseconds since DateTime.MinValue, the scale MsToFullTimeCode expects.
      return dt.Ticks / 10000;
    }

    /// <summary>
    /// 时间间隔转换为时间码
    /// </summary>
    /// <param name="timeSpan"></param>
    /// <param name="videoStandard">视频标准</param>
    /// <returns></returns>
    public static string TimeSpanToTimeCode(TimeSpan timeSpan, VideoStandard videoStandard = VideoStandard.PAL) {
      // Only the Hours component is used, so days are lost: 26 hours prints "02". Negative spans
      // print negative parts such as "-01".
      return timeSpan.Hours.ToString("D2", NumberFormatInfo.InvariantInfo) + ":" +
        timeSpan.Minutes.ToString("D2", NumberFormatInfo.InvariantInfo) + ":" +
        timeSpan.Seconds.ToString("D2", NumberFormatInfo.InvariantInfo) + ":" +
        MsToFrame(timeSpan.Milliseconds, videoStandard).ToString("D2", NumberFormatInfo.InvariantInfo);
    }

    /// <summary>
    /// Field转换为毫秒
    /// </summary>
    /// <param name="field"></param>
    /// <param name="videoStandard">视频标准</param>
    public static long FieldToMs(long field, VideoStandard videoStandard = VideoStandard.PAL) {
      // One field is half a frame, so 20 ms in PAL. Example: field 3 gives 60 ms in PAL, and 50.05
      // becomes 51 in NTSC.
      double ms = field * (GetOneKeyFrameMS(videoStandard) / 2);
      return FormatMs(ms, videoStandard);
    }

    /// <summary>
    /// Ms转换为Field
    /// </summary>
    /// <param name="ms"></param>
    /// <param name="videoStandard">视频标准</param>
    public static long MsToField(long ms, VideoStandard videoStandard = VideoStandard.PAL) {
      // Truncates. Example: 59 ms in PAL gives field 2.
      return (long)(ms / (GetOneKeyFrameMS(videoStandard) / 2));
    }

    /// <summary>
    /// 获取时间范围
    /// </summary>
    /// <param name="inPositionFullTime">起始时间</param>
    /// <param name="shortIn">短入点</param>
    /// <param name="shortOut">短出点</param>
    /// <param name="videoStandard">视频类型</param>
    /// <returns></returns>
    public static long GetDuration(string inPositionFullTime, uint shortIn, uint shortOut, VideoStandard videoStandard = VideoStandard.PAL) {
      // The start time cancels out, so the result depends only on the two field offsets. Example:
      // PAL in 2 and out 10 gives 160 ms. The result is negative when shortOut < shortIn.
      long fullTimeMS = FullTimeCodeToMs(inPositionFullTime, videoStandard);
      long inPositionMS = fullTimeMS + FieldToMs(shortIn, videoStandard);
      long outPositionMS = fullTimeMS + FieldToMs(shortOut, videoStandard);
      return outPositionMS - inPositionMS;
    }

    /// <summary>
    /// 获取指定位置
    /// </summary>
    /// <param name="inPositionFullTime">起始时间</param>
    /// <param name="fieldOffset">偏移量</param>
    /// <param name="videoStandard">视频类型</param>
    /// <returns></returns>
    public static long GetPosition(string inPositionFullTime, uint fieldOffset, VideoStandard videoStandard = VideoStandard.PAL) {
      long fullTimeMS = FullTimeCodeToMs(inPositionFullTime, videoStandard);
      return fullTimeMS + FieldToMs(fieldOffset, videoStandard);
    }

    /// <summary>
    /// 获取指定位置字符串
    /// </summary>
    /// <param name="inPositionFullTime">起始时间</param>
    /// <param name="fieldOffset">偏移量</param>
    /// <param name="videoStandard">视频类型</param>
    /// <returns></returns>
    public static string GetPositionStr(string inPositionFullTime, uint fieldOffset, VideoStandard videoStandard = VideoStandard.PAL) {
      // An unparsable start gives 0 as the base, so the text lands near 0001-01-01.
      double ms = GetPosition(inPositionFullTime, fieldOffset, videoStandard);
      return MsToFullTimeCode(ms, videoStandard);
    }

    /// <summary>
    /// 获取指定位置
    /// </summary>
    /// <param name="inPosition">起始时间</param>
    /// <param name="fieldOffset">偏移量</param>
    /// <param name="videoStandard">视频类型</param>
    /// <returns></returns>
    public static DateTime GetPositionDateTime(DateTime inPosition, uint fieldOffset, VideoStandard videoStandard = VideoStandard.PAL) {
      return inPosition.AddMilliseconds(FieldToMs(fieldOffset, videoStandard));
    }

    /// <summary>
    /// 格式化时间差显示
    /// </summary>
    /// <param name="ms">时间差数值</param>
    /// <param name="videoStandard">视频标准</param>
    /// <returns>格式化后的时间差数值</returns>
    private static long FormatMs(double ms, VideoStandard videoStandard) {
      // NTSC and NTSCJ truncate and then always add 1, even for whole values: frame 0 gives 1 ms.
      if (videoStandard == VideoStandard.NTSC || videoStandard == VideoStandard.NTSCJ) {
        //兼容956协议，serialDevice/Convert会对值进行四舍五入计算，导致基本头和MXF测量值相差2帧。
        return ((long)ms) + 1;
      }
      else if (videoStandard == VideoStandard.PAL) {
        return (long)ms;
      }
      else {
        throw new ArgumentOutOfRangeException("ms");
      }
    }

    /// <summary>
    /// 把原始LTC转换为用户LTC
    /// </summary>
    /// <param name="srcLTc">LTC</param>
    /// <param name="refUserTc">转换前的用户LTC</param>
    /// <param name="refLTc">转换前的LTC </param>
    /// <returns></returns>
    public static DateTime ConvertToUserTc(DateTime srcLTc, DateTime refUserTc, DateTime refLTc) {
      // Keeps the user code at the same offset from the reference pair. Example: refLTc 10:00:00,
      // refUserTc 01:00:00 and srcLTc 10:00:05 give 01:00:05. A result before DateTime.MinValue
      // throws.
      return refUserTc.Subtract(refLTc - srcLTc);
    }

    /// <summary>
    /// 把用户LTC转换为原始LTC
    /// </summary>
    /// <param name="srcUserTc">LTC</param>
    /// <param name="refUserTc">转换前的用户LTC</param>
    /// <param name="refLTc">转换前的LTC </param>
    /// <returns></returns>
    public static DateTime ConvertToLTc(DateTime srcUserTc, DateTime refUserTc, DateTime refLTc) {
      // Inverse of ConvertToUserTc using the same reference pair.
      return refLTc.Subtract(refUserTc - srcUserTc);
    }
  }
}
