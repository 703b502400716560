/*
 * Common base for device messages. It stores the family, type, name, network name and text,
 * supplies an icon chosen from the family or the type, and leaves Render to subclasses. It also
 * implements IValueConverter, so an instance can act as a binding converter; both directions
 * ignore their input and return a newly rendered element.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Truck.Themes;

namespace Truck.Controls.Configuration.Messages.Business
{
    public abstract class MessageBase : IValueConverter, IMessage
    {
        protected readonly string DeviceType;
        protected readonly string DeviceName;
        protected readonly string DeviceNetName;
        public string Message { get; }
        protected readonly string DeviceFamily;

        public abstract FrameworkElement Render();
        protected virtual ImageSource Icon
        {
            get
            {
                // Example: family "Mini PC" loads the icon with DeviceType and "Mini PC", while
                // any other family passes DeviceType twice. DeviceFamily must not be null or
                // Equals throws; MessagesService passes string.Empty, which takes the DeviceType
                // branch.
                var imgFamily = DeviceFamily.Equals("Mini PC") ? DeviceFamily : DeviceType;
                return ImageUnity.LoadDeviceIconOnLocal(DeviceType, imgFamily);
            }
        }
        
        protected MessageBase(string deviceFamily, string deviceType, string deviceName, string message)
        {
            DeviceType = deviceType;
            DeviceFamily = deviceFamily;
            DeviceName = deviceName;
            // Set to empty rather than null; the view treats blank as absent and collapses the
            // field.
            DeviceNetName = string.Empty;
            Message = message;            
        }

        protected MessageBase(string deviceFamily, string deviceType, string deviceName, string deviceNetName, string message)
        {
            DeviceFamily = deviceFamily;
            DeviceType = deviceType;
            DeviceName = deviceName;
            DeviceNetName = deviceNetName;
            Message = message;
        }
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Render();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns a rendered element, not the source value, just like Convert.
            return Render();
        }
    }
}
