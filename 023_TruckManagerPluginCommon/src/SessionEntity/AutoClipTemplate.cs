/*
 * Observable holder for an auto-naming template text and a flag marking it as custom, so bound
 * views refresh whenever either property is set.
 */
using GalaSoft.MvvmLight;

namespace TruckManagerPlugin.Common.SessionEntity
{
    /// <summary>
    /// 自动命名模板类
    /// </summary>
    public class AutoClipTemplate : ObservableObject
    {
        private string _content;
        private bool _isCustom;

        /// <summary>
        /// 构造函数
        /// </summary>
        public AutoClipTemplate():this(false)
        { }

        /// <summary>
        /// 构造函数
        /// </summary>
        public AutoClipTemplate(bool isCustom)
        {
            // The field is set directly, so construction raises no PropertyChanged; the
            // parameterless constructor passes false.
            _isCustom = isCustom;
        }

        /// <summary>
        /// 值
        /// </summary>
        public string Content
        {
            get
            {
                return _content; 
            }
            set
            {
                // There is no equality check: each assignment, even of the same text, raises
                // PropertyChanged; IsCustom behaves the same.
                _content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        /// <summary>
        /// 是否为自定义的
        /// </summary>
        public bool IsCustom
        {
            get
            {
                return _isCustom;
            }
            set
            {
                _isCustom = value;
                RaisePropertyChanged(() => IsCustom);
            }
        }
    }
}
