/*
 * Helpers for the application's merged resource dictionaries: ClearType removes each
 * LanguageResource merged into Application.Current.Resources, and MergeResource adds a dictionary
 * to the receiver's merged list only once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TruckManagerPlugin.Common.ResourceLoader
{
    /// <summary>
    /// 资源字典扩展类型
    /// </summary>
    public static class ResourceDictionaryExtension
    {
        /// <summary>
        /// 从资源字典中移除资源
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="resourceDictionary"></param>
        public static void ClearType<T>(this ResourceDictionary resourceDictionary) where T:ResourceDictionary
        {
            // The matches are copied into a list first, because removing items from
            // MergedDictionaries while enumerating it would invalidate the enumeration.
            var dictionaries = new List<LanguageResource>(
                Application.Current.Resources.MergedDictionaries.OfType<LanguageResource>().Select(dictionary => dictionary));

            foreach (var d in dictionaries)
            {
                Application.Current.Resources.MergedDictionaries.Remove(d);
            }

        }

        /// <summary>
        /// 合并资源项
        /// </summary>
        /// <param name="resourceDictionary">当前资源字典</param>
        /// <param name="mergeDictionary">需要被合并的资源字典</param>
        public static void MergeResource(this ResourceDictionary resourceDictionary, ResourceDictionary mergeDictionary)
        {
            // Dictionaries already merged are skipped, so repeated calls leave a single copy.
            if (!resourceDictionary.MergedDictionaries.Contains(mergeDictionary))
            {
                resourceDictionary.MergedDictionaries.Add(mergeDictionary);
            }
        }
    }
}
