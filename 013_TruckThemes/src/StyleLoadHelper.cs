/*
 * Reads StyleConfig.xml from the application base directory once, when the class is first used,
 * and keeps the first entry with a ThemeType and the first with a Language. LoadStyle() clears the
 * application's merged dictionaries, applies the named theme through ThemeManager, then adds the
 * Truck and common controls dictionaries. LoadLanguage only appends its dictionary, so it has to
 * run after LoadStyle, whose Clear would otherwise remove it. Style failures are logged and
 * returned as false.
 */
using TORBETOR.Themes.WPF.Utils;
using Truck.Unity;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace Truck.Themes
{
    public static class StyleLoadHelper
    {
        /// <summary>
        /// The pack URI of the Truck theme
        /// </summary>
        private const string TruckThemeUri = "/Truck.Themes;component/Truck.Theme.xaml";

        /// <summary>
        /// The pack URI of the common controls' theme
        /// </summary>
        private const string ControlsThemeUri = "/Truck.Controls.Common;component/Theme.xaml";

        /// <summary>
        /// Kept after the static constructor so LoadLanguage can read the Language entry later.
        /// </summary>
        private static readonly StyleConfig styleconfig;

        static StyleLoadHelper()
        {
            var styleconfigpath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StyleConfig.xml");
            // If StyleConfig.xml is missing, ReadAllText throws here, and the first use of this
            // class fails with a TypeInitializationException.
            styleconfig = File.ReadAllText(styleconfigpath).ToObjectFromXmlInTM<StyleConfig>();
            // Later entries with a ThemeType are ignored; if none has one, ThemeType stays null
            // and LoadStyle() returns false.
            var style = styleconfig.StyleList.FirstOrDefault(x => !string.IsNullOrEmpty(x.ThemeType));
            if (style != null)
            {
                ThemeType = style.ThemeType;
            }
        }

        /// <summary>
        /// Gets or sets the type of the theme.
        /// </summary>
        /// <value>
        /// The type of the theme.
        /// </value>
        public static string ThemeType { get; set; }

        /// <summary>
        /// Loads the style.
        /// </summary>
        /// <param name="themeType">Type of the theme.</param>
        /// <returns> sucess or not </returns>
        public static bool LoadStyle(ThemeManager.ThemeType themeType)
        {
            try
            {
                ThemeManager.ApplyTheme(themeType);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "Style Init", ex);
            }

            return false;
        }

        /// <summary>
        /// Loads the style.
        /// </summary>
        /// <returns> sucess or not</returns>
        public static bool LoadStyle()
        {
            try
            {
                bool issucess = false;
                Application.Current.Resources.MergedDictionaries.Clear();
                if (!string.IsNullOrEmpty(ThemeType))
                {
                    // Enum.Parse is case-sensitive, and an unknown name throws; the catch below
                    // logs it, and the dictionaries stay cleared.
                    LoadStyle((ThemeManager.ThemeType)Enum.Parse(typeof(ThemeManager.ThemeType), ThemeType));
                    var truckTheme = new ResourceDictionary { Source = new Uri(TruckThemeUri, UriKind.Relative) };
                    Application.Current.Resources.MergedDictionaries.Add(truckTheme);
                    // Added after the Truck theme, so on a duplicate key the controls theme wins,
                    // because WPF searches later merged dictionaries first.
                    var controlsTheme = new ResourceDictionary { Source = new Uri(ControlsThemeUri, UriKind.Relative) };
                    Application.Current.Resources.MergedDictionaries.Add(controlsTheme);
                    issucess = true;
                }

                return issucess;
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "Style Init", ex);
            }

            return false;
        }

        /// <summary>
        /// Nothing is cleared here, so each call adds one more copy of the language dictionary.
        /// </summary>
        public static void LoadLanguage()
        {
            var style = styleconfig.StyleList.FirstOrDefault(x => !string.IsNullOrEmpty(x.Language));
            if (style != null)
            {
                // Parsing is case-sensitive, so "english" works but "English" throws, and nothing
                // here catches it.
                LoadLanguage((Language)Enum.Parse(typeof(Language), style.Language));
            }
        }

        private static void LoadLanguage(Language language)
        {
            // For example, Language.english gives "/Truck.Themes;component/Language_english.xaml".
            string lanuage = string.Format("/Truck.Themes;component/Language_{0}.xaml", language);
            var mypackSource = new ResourceDictionary { Source = new Uri(lanuage, UriKind.Relative) };
            Application.Current.Resources.MergedDictionaries.Add(mypackSource);
        }
    }
}
