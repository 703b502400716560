/*
 * Static conversions between field counts, frames, seconds and DateTime, with two fields per frame
 * and 25 frames per second for PAL or 30 for NTSC and NTSCDrop; any other rate throws. TimeCode
 * builds absolute counts from DateTime ticks, so a count of 0 is 0001-01-01 00:00:00.
 */
using System;

namespace Lib.Common
{
    public class TimeCodeAssistant
    {
        public static int GetFrame(long totalFileds, FrameRate frameRate)
        {
            // Returns the frame within its second: for PAL, 101 fields is 50 frames and 50 % 25
            // gives frame 0.
            var frames = totalFileds / 2;
            switch (frameRate)
            {
                case FrameRate.PAL:
                    return (int)(frames % 25);
                case FrameRate.NTSC:
                case FrameRate.NTSCDrop:
                    return (int)(frames % 30);
                default:
                    throw new ArgumentOutOfRangeException("frameRate");
            }
        }

        public static bool GetParity(long totalFileds)
        {
            // Odd counts mean parity true. A negative odd count gives -1 here and so reads as
            // false.
            int i = (int)(totalFileds % 2);
            return i == 1;
        }

        public static double GetTotalSeconds(long totalFileds, FrameRate frameRate)
        {
            long frames = totalFileds / 2;
            return GetSecondsFromFrames(frames, frameRate);
        }

        /// <summary> 返回[Year:Month:Day Hour:Minute:Seconds] + [Frame] + [Parity]确定的总Fileds数。约定，1 frame = 2 fileds。
        /// 现在播出系统支持[P1][P2]2 fileds的帧格式，
        /// 但是计算总fileds数时，所有涉及到frame的计算都忽视Filed的概念，把这些fileds当做frame。可以简单的相信frame=fileds，
        /// 除了在最后(return时)，frame乘以了2，从而得到的总fileds数是没有区分[P1][P2]的总fileds数，这正是我们需要的。
        /// </summary>
        public static long GetTotalFiledsForTimeCode(int year, int month, int day, int hour, int minute, int second,
                                      int frame, bool parity, FrameRate frameRate)
        {
            var d1 = new DateTime(year, month, day, hour, minute, second);

            // Whole seconds since 0001-01-01, since each second is 10,000,000 ticks; sub-second
            // ticks are truncated.
            var seconds = d1.Ticks /10000000; //直接用总的ticks计算，ticks中已经包含了days和其它时间信息。

            var frames = GetFramesFromSeconds(seconds, frameRate);
            frames += frame;

            // PAL example for 0001-01-01 00:00:01, frame 3, parity true: 1 s is 25 frames, plus 3
            // is 28, doubled is 56, plus 1 is 57.
            var totalFields = frames * 2;
            totalFields += parity ? 1 : 0;

            return totalFields;
        }

        public static double GetSecondsFromFrames(long frames, FrameRate frameRate)
        {
            switch (frameRate)
            {
                case FrameRate.PAL:
                    return frames / 25.0;
                case FrameRate.NTSC:
                case FrameRate.NTSCDrop:
                    return frames / 30.0;
                default:
                    throw new ArgumentOutOfRangeException("frameRate");
            }
        }

        public static long GetFramesFromSeconds(long seconds, FrameRate frameRate)
        {
            switch (frameRate)
            {
                case FrameRate.PAL:
                    // NTSCDrop is counted as a flat 30 frames per second, the same as NTSC, with
                    // no frames dropped.
                    return seconds * 25;
                case FrameRate.NTSC:
                case FrameRate.NTSCDrop:
                    return seconds * 30;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static long GetFiledsFromSeconds(long seconds, FrameRate frameRate)
        {
            double frames = GetFramesFromSeconds(seconds, frameRate);
            return (long)frames * 2;
        }

        public static DateTime GetDateTimeAccurateToSecond(long totalFileds, FrameRate frameRate)
        {
            var seconds = GetTotalSeconds(totalFileds, frameRate);
            // The double is truncated toward zero before scaling to ticks, so any fraction of a
            // second is lost.
            return new DateTime((long)seconds * 10000000);//Ticks
        }

        public static TimeSpan GetTimeSpanAccurateToSecond(long totalFileds, FrameRate frameRate)
        {
            var seconds = GetTotalSeconds(totalFileds, frameRate);
            // The (int) cast truncates the fraction; only whole seconds reach the TimeSpan.
            return new TimeSpan(0, 0, 0, (int)seconds);
        }
    }
}
