/*
 * Tags a field, such as a LanguageType member, with a culture code; LanguageResourceManager reads
 * it to match the UI culture, set the thread cultures and name the language file.
 */
using System;

namespace TruckManagerPlugin.Common.ResourceLoader
{
    /// <summary>
    /// 语言code自定义标识
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class LocationAttribute : Attribute
    {
        /// <summary>
        /// 带参数的构造函数
        /// </summary>
        /// <param name="localCode">语言code</param>
        public LocationAttribute(string localCode)
        {
            LocalCode = localCode;
        }

        /// <summary>
        /// 获取标识
        /// </summary>
        public string LocalCode { get; private set; }
    }
}
