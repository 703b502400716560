/*
 * Observable transition length in seconds and frames with range-checked setters; unchanged or
 * out-of-range values are dropped without a PropertyChanged event, and Equals treats durations
 * with equal seconds and frames as equal.
 */
using System;
using GalaSoft.MvvmLight;

namespace TruckManagerPlugin.Common.SessionEntity
{
    /// <summary>
    /// 过渡时隔（持续时间）
    /// </summary>
    [Serializable]
    public class TransitionDuration : ObservableObject
    {
        private int _second;
        private int _frame;

        /// <summary>
        /// 初始化
        /// </summary>
        public TransitionDuration()
        {
            // Default is 10 frames and 0 seconds.
            Frame = TransitionDurationHelper.DefaultFrame;
            // This goes through the setter: _second already holds 0, so it returns early with no
            // event, while Frame moved from 0 to 10 and raised one.
            Second = TransitionDurationHelper.DefaultSecond;
        }

        /// <summary>
        /// 秒
        /// </summary>
        public int Second
        {
            get
            {
                return _second;
            }
            set
            {
                if (_second==value)
                { return; }
                // Only 0 to 59 is kept; e.g. setting 75 or -1 silently leaves the previous value.
                if (value<0)
                { return; }
                if (value>59)
                { return; }
                _second = value;
                RaisePropertyChanged(() => Second);
            }
        }

        /// <summary>
        /// 帧
        /// </summary>
        public int Frame
        {
            get
            {
                return _frame;
            }
            set
            {
                if (_frame==value)
                { return; }
                // Frames only need to be non-negative; no upper bound is checked here.
                if (value<0)
                { return; }
                _frame = value;
                RaisePropertyChanged(() => Frame);
            }
        }

        /// <summary>
        /// 是否相等
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as TransitionDuration;
            // Null or any other type compares unequal.
            if (item == null)
            { return false; }
            return (item.Frame == Frame) && (item.Second == Second);
        }
    }
}
