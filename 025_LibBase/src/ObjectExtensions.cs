using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Lib.Base
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Same as string.IsNullOrEmpty; a null string gives true.
        /// </summary>
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Convert.ToBoolean: a bool, or text "true"/"false" in any case; null gives false, other
        /// text throws FormatException.
        /// </summary>
        public static bool ToBoolean(this object obj)
        {
            return Convert.ToBoolean(obj);
        }

        /// <summary>
        /// Convert.ToInt32: null gives 0; empty or non-numeric text throws FormatException and a
        /// value outside Int32 throws OverflowException.
        /// </summary>
        public static int ToInt32(this string str)
        {
            return Convert.ToInt32(str);
        }

        /// <summary>
        /// A full copy made through binary serialization, so every type in the graph must be
        /// [Serializable].
        /// </summary>
        public static T DeepClone<T>(this T obj)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
