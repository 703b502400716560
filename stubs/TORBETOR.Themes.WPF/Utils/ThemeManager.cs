// Stand-in for TORBETOR.Themes.WPF.Utils.ThemeManager of the maker's WPF theme library (not on any
// registry): the theme names StyleConfig.xml may give, and ApplyTheme, which merges the named
// theme's resource dictionary (Themes/<name>.xaml in this assembly) into the application's.
using System;
using System.Linq;
using System.Windows;

namespace TORBETOR.Themes.WPF.Utils
{
    public static class ThemeManager
    {
        /// <summary>
        /// Member names are matched against the ThemeType attribute of StyleConfig.xml and name the
        /// dictionaries under Themes/.
        /// </summary>
        public enum ThemeType
        {
            Dark
        }

        private const string ThemeUriPrefix = "/TORBETOR.Themes.WPF;component/Themes/";

        /// <summary>
        /// Merges the theme into Application.Current.Resources. A theme merged earlier is replaced
        /// in its place, so dictionaries added after it still override its keys.
        /// </summary>
        public static void ApplyTheme(ThemeType themeType)
        {
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            var theme = new ResourceDictionary { Source = new Uri(ThemeUriPrefix + themeType + ".xaml", UriKind.Relative) };

            var old = dictionaries.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.StartsWith(ThemeUriPrefix, StringComparison.OrdinalIgnoreCase));
            if (old == null)
            {
                dictionaries.Add(theme);
                return;
            }

            var index = dictionaries.IndexOf(old);
            dictionaries.RemoveAt(index);
            dictionaries.Insert(index, theme);
        }
    }
}
