using System;
using System.Linq;
using Newtonsoft.Json;

namespace PRIRORIO.Plugins.Truck.Core
{
    public static class ExtensionMethods
    {
        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The attribute on the enum member, or null when it has none (or the value is no member).
        /// </summary>
        public static TAttribute GetCustormAttribute<TAttribute>(this Enum value) where TAttribute : Attribute
        {
            var field = value.GetType().GetField(value.ToString());
            return field == null ? null : field.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>().FirstOrDefault();
        }
    }
}
