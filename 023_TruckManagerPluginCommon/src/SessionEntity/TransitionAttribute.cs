using System;

namespace TruckManagerPlugin.Common.SessionEntity
{
    /// <summary>
    /// 转场图标标识
    /// </summary>
    public class TransitionAttribute : Attribute
    {
        /// <summary>
        /// 带参数的构造函数
        /// </summary>
        /// <param name="imageSourceKey">图片源的Key</param>
        /// <param name="descriptionKey">显示名称的Key</param>
        public TransitionAttribute(string imageSourceKey, string descriptionKey)
        {
            // Both values are resource keys, not display text, and are looked up elsewhere.
            ImageSourceKey = imageSourceKey;
            DescriptionKey = descriptionKey;
        }

        /// <summary>
        /// 获取或者设置ImageSourceKey
        /// </summary>
        public string ImageSourceKey { get; private set; }

        /// <summary>
        /// 获取或者设置DescriptionKey
        /// </summary>
        public string DescriptionKey { get; private set; }
    }
}
