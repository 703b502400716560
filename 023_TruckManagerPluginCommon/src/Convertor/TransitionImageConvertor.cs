/*
 * Maps a transition type to a resource URI for its icon, using the ImageSourceKey from its
 * TransitionAttribute. It parses the value by name case-insensitively, reads the attribute, and
 * builds the URI through ResourceManager. It returns null when the value is null, unparseable or
 * has no attribute. It also returns null when the image key is empty, as for None. ConvertBack
 * always returns null, so the binding is display-only.
 */
using TruckManagerPlugin.Common.SessionEntity;
using System;
using System.Globalization;
using System.Windows.Data;
using PRIRORIO.Plugins.Truck.Core;

namespace TruckManagerPlugin.Common.Convertor
{
    [ValueConversion(typeof(TransitionTypes), typeof(string))]
    public class TransitionImageConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TransitionAttribute attribue;
            if(!GetTransitionAttribute(value, out attribue))
            {
                return null;
            }

            // None declares an empty image key, so this check keeps it from producing a URI with
            // no file name.
            if(attribue.ImageSourceKey.IsNullOrEmpty())
            {
                return null;
            }

            return Common.ResourceLoader.ResourceManager.BuildResourceUri(attribue.ImageSourceKey);
        }

        private static bool GetTransitionAttribute(object value, out TransitionAttribute attribue)
        {
            attribue = null;
            if(value == null)
            {
                return false;
            }

            TransitionTypes transitionType;
            if(!Enum.TryParse(value.ToString(), true, out transitionType))
            {
                return false;
            }

            // The same parse-and-lookup as the description converter, duplicated locally so each
            // converter stands alone.
            attribue = transitionType.GetCustormAttribute<TransitionAttribute>();
            if(attribue == null)
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
