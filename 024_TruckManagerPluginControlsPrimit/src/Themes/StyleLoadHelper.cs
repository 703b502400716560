using System;
using System.Linq;
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace TruckManagerPlugin.Controls.Themes
{
    /// <summary>
    /// Gives a plug-in view the styles of the plug-in controls.
    /// </summary>
    public class StyleLoadHelper
    {
        public static StyleLoadHelper instance = new StyleLoadHelper();

        private const string packUri = "/TruckManagerPlugin.Controls;component/Themes/Generic.xaml";

        /// <summary>
        /// Merges the controls' styles into the element's resources, once.
        /// </summary>
        public void LoadStyle(FrameworkElement element)
        {
            var source = new Uri(packUri, UriKind.Relative);
            if (element.Resources.MergedDictionaries.Any(dictionary => dictionary.Source == source))
            {
                return;
            }
            element.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = source });
        }
    }
}
