using System;
using System.Resources;

namespace TruckManagerPlugin.Common.Convertor
{
    /// <summary>
    /// Manager the Resource
    /// </summary>
    public static class ResourceManager
    {
        /// <summary>
        /// Builds a resource path that can be used anywhere, from anywhere
        /// </summary>
        /// <param name="resource">The path of resource (ex: default.png)</param>
        /// <returns>A resource path</returns>
        public static string BuildResourcePath(string resource)
        {
            // The pack URI points into the TruckManagerPlugin.Controls assembly, so the image must
            // be compiled there as a Resource under Themes/Images; for default.png the result ends
            // in Themes\Images\default.png.
            return string.Format
                (@"pack://application:,,,/TruckManagerPlugin.Controls;component/Themes\Images\{0}", resource);
        }

        /// <summary>
        /// Builds a resource Uri that can be used anywhere, from anywhere
        /// </summary>
        /// <param name="resource">The path of resource (ex: default.png)</param>
        /// <returns>A resource path</returns>
        public static Uri BuildResourceUri(string resource)
        {
            // The same path as BuildResourcePath wrapped in a Uri; the constructor throws
            // UriFormatException if the resource name makes the string invalid.
            return new Uri(string.Format
                (@"pack://application:,,,/TruckManagerPlugin.Controls;component/Themes\Images\{0}", resource));
        }
    }
}
