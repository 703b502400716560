/*
 * Reports a successful device operation as a SuccessMessageView that shows the text, device name,
 * network name and device icon.
 */
using System.Windows;
using Truck.Controls.Configuration.Messages.MessagesViews;

namespace Truck.Controls.Configuration.Messages.Business
{

    internal sealed class SuccessMessage : MessageBase 
    {
        /// <summary>
        /// The network name stays empty, so the view hides it.
        /// </summary>
        public SuccessMessage(string deviceFAmily, string deviceType, string deviceName, string message) : base(deviceFAmily, deviceType, deviceName, message)
        {}

        public SuccessMessage(string deviceFAmily, string deviceType, string deviceName, string deviceNetName, string message) : base(deviceFAmily, deviceType, deviceName, deviceNetName, message)
        {}
        
        public override FrameworkElement Render()
        {
            // Setting Icon calls the base getter, so the image is loaded again on every Render,
            // and the device family must not be null.
            return new SuccessMessageView
            {
                DataContext = new SuccessMessageViewModel
                {
                    Message = Message,
                    DeviceName = DeviceName,
                    DeviceNetName = DeviceNetName,
                    Icon = Icon
                }
            };
        }
    }
}
