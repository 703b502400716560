/*
 * Builds resource locations from a file name: pack URIs for images under Themes\Images in a
 * referenced assembly's component, and a disk path under Themes\Document in the application's base
 * directory.
 */
using System;

namespace TruckManagerPlugin.Common.ResourceLoader
{
    /// <summary>
    /// 资源管理器
    /// </summary>
    public static class ResourceManager
    {
        /// <summary>
        /// 构造资源文件目录
        /// </summary>
        /// <param name="resource">资源文件名</param>
        /// <returns>资源文件全名</returns>
        public static string BuildResourcePath(string resource)
        {
            // Example: "play.png" gives the pack string ending in
            // component/Themes\Images\play.png; BuildResourceUri wraps the same text in a Uri.
            return string.Format(@"pack://application:,,,/MultiCameraReview.Controls;component/Themes\Images\{0}", resource);
        }

        /// <summary>
        /// 构造资源文件路径
        /// </summary>
        /// <param name="resource">资源文件名</param>
        /// <returns>资源文件URI</returns>
        public static Uri BuildResourceUri(string resource)
        {
            return new Uri(string.Format(@"pack://application:,,,/MultiCameraReview.Controls;component/Themes\Images\{0}", resource));
        }

        /// <summary>
        /// 构建term出图
        /// </summary>
        /// <param name="resourceName">资源名称</param>
        /// <returns>term出图</returns>
        public static string BuildResource(string resourceName)
        {
            // Resolved against the AppDomain base directory, so the result is a file system path
            // rather than a pack URI.
            return string.Format(@"{0}\Themes\Document\{1}", AppDomain.CurrentDomain.BaseDirectory, resourceName);
        }
    }
}
