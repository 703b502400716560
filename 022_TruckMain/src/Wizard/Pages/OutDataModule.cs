/*
 * Plain data classes that describe audio/video output options as a tree. A StandardFormate holds a
 * list of Video entries, and each Video holds a list of CodeBit entries and one Audio.
 * AVSettingIndex records the default choices separately. Every value is kept as an unparsed
 * string, and the nested collections start empty rather than null.
 */
using System.Collections.Generic;

namespace Truck.Main.Wizard.Pages
{
    public class StandardFormate
    {
        /// <summary>
        /// 制式
        /// </summary>
        public string StandardName { get; set; }

        /// <summary>
        /// 频率
        /// </summary>
        public string Frequency { get; set; }


        /// <summary>
        /// Default resolution for this standard, stored as a plain string next to the Video list
        /// rather than as a reference into it.
        /// </summary>
        public string DefaultResolutionValue { get; set; }

        /// <summary>
        /// 视频制式
        /// </summary>
        private List<Video> _videoFormates = new List<Video>();

        public List<Video> VideoFormates
        {
            get { return _videoFormates; }
            // Assignment replaces the whole list, so a null assigned here reaches any caller that
            // iterates VideoFormates.
            set { _videoFormates = value; }
        }
    }


    public class Video
    {
        /// <summary>
        /// 制式名
        /// </summary>
        public string ResolutionName { get; set; }

        /// <summary>
        /// 分辨率
        /// </summary>
        public string ResolutionValue { get; set; }
        /// <summary>
        /// Default compression value for this resolution; nothing here ties it to an entry in
        /// CodeBits.
        /// </summary>
        public string DefaultCodecIntraValue { get; set; }
        private List<CodeBit> _codeBits = new List<CodeBit>();

        /// <summary>
        /// 码流与音频
        /// </summary>
        public List<CodeBit> CodeBits
        {
            get { return _codeBits; }
            set { _codeBits = value; }
        }

        /// <summary>
        /// 音频
        /// </summary>
        public Audio Audio
        {
            get { return _audio; }
            set { _audio = value; }
        }

        /// <summary>
        /// Set at declaration so Audio is not null unless a caller assigns null through the setter.
        /// </summary>
        private Audio _audio = new Audio();
    }



    public class CodeBit
    {
        public string CodecIntra { get; set; }
        public string CodecIntraValue { get; set; }
        /// <summary>
        /// 码率
        /// </summary>
        public string Bitrate { get; set; }
        /// <summary>
        /// 码率最大值
        /// </summary>
        public string MaxBit { get; set; }
        /// <summary>
        /// 码率最小值
        /// </summary>
        public string MinBit { get; set; }
    }

    public class Audio
    {
        /// <summary>
        /// 单声道
        /// </summary>
        public string Nbmono { get; set; }
    }

    /// <summary>
    /// Holds the selected defaults for the whole tree as separate strings, with no reference to any
    /// StandardFormate instance.
    /// </summary>
    public class AVSettingIndex
    {
        /// <summary>
        /// 默认制式
        /// </summary>
        public string DefaultStandardFormate { get; set; }
        /// <summary>
        /// 默认分辨率
        /// </summary>
        public string DefaultResolutionValue { get; set; }
        /// <summary>
        /// 默认帧内压缩
        /// </summary>
        public string DefaultCodecIntraValue { get; set; }
        /// <summary>
        /// 默认码率
        /// </summary>
        public string DefaultBitrate { get; set; }
        /// <summary>
        /// 默认通道个数
        /// </summary>
        public string DefaultNbmono { get; set; }
    }
}
