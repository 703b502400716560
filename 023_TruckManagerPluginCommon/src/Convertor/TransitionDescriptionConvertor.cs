/*
 * Maps a transition type, given as the enum or any value whose string form names one, to the
 * description key from its TransitionAttribute for display binding. Conversion is one-way.
 */
using System;
using TruckManagerPlugin.Common.SessionEntity;
using System.Globalization;
using System.Windows.Data;
using PRIRORIO.Plugins.Truck.Core;

namespace TruckManagerPlugin.Common.Convertor
{
    [ValueConversion(typeof(TransitionTypes), typeof(string))]
    public class TransitionDescriptionConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TransitionAttribute attribue;
            // Any failure in the lookup gives null, so a binding target shows nothing rather than
            // throwing; for example, NULL has no attribute.
            if(!GetTransitionAttribute(value, out attribue))
            {
                return null;
            }

            return attribue.DescriptionKey;
        }

        /// <summary>
        /// Parses the value's string form case-insensitively, so "mix" and "MIX" both yield MIX,
        /// then reads the attribute from the enum member.
        /// </summary>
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

            attribue = transitionType.GetCustormAttribute<TransitionAttribute>();
            if(attribue == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// No reverse mapping exists, so edits flowing back from the target yield null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
