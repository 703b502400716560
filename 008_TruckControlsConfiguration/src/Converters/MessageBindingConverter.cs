/*
 * Lets a XAML binding show any IMessage by returning the element built by its Render method; the
 * conversion works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Truck.Controls.Configuration.Messages.Business;

namespace Truck.Controls.Configuration.Converters
{
    /// <summary>
    /// Used to convert form a Message to UIElement
    /// </summary>
    public class MessageBindingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not an IMessage, including null, gives null, so the bound content
            // stays empty.
            var message = value as IMessage;
            return message?.Render();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only use this converter on one-way bindings.
            throw new NotSupportedException();
        }
    }

}
