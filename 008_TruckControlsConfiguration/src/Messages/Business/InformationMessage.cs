/*
 * A plain informational message that renders as an InformationMessageView bound to its text,
 * device name and network name.
 */
using System.Windows;
using Truck.Controls.Configuration.Messages.MessagesViews;

namespace Truck.Controls.Configuration.Messages.Business
{
    internal sealed class InformationMessage : MessageBase 
    {
        /// <summary>
        /// Without a network name the base stores an empty string, which hides that field in the
        /// view.
        /// </summary>
        public InformationMessage(string deviceFAmily, string deviceType, string deviceName, string message) : base(deviceFAmily, deviceType, deviceName, message)
        {}

        public InformationMessage(string deviceFAmily, string deviceType, string deviceName, string deviceNetName, string message) : base(deviceFAmily, deviceType, deviceName, deviceNetName, message)
        {}

        public override FrameworkElement Render()
        {
            // No icon is set here, so the view model's Icon stays null and the base Icon getter,
            // which reads DeviceFamily, is never called.
            return new InformationMessageView
            {
                DataContext = new InformationMessageViewModel
                {
                    Message = Message,
                    DeviceName = DeviceName,
                    DeviceNetName = DeviceNetName
                }
            };
        }
    }
}
