/*
 * A message that offers an overwrite action. It renders an OverWriteMessageView with the device
 * details, icon and text, plus a command that passes this message to the supplied callback.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using Truck.Controls.Configuration.Messages.MessagesViews;

namespace Truck.Controls.Configuration.Messages.Business
{
    internal sealed class OverWriteMessage : MessageBase 
    {
        /// <summary>
        /// Required: the command is always built without a null check, so a null action throws when
        /// the command runs.
        /// </summary>
        private readonly Action<IMessage> _overWriteAction;

        public OverWriteMessage(string deviceFAmily, string deviceType, string deviceName, string deviceNetName, string message, Action<IMessage> overWriteAction) : base(deviceFAmily, deviceType, deviceName, deviceNetName, message)
        {
            _overWriteAction = overWriteAction;
        }

        /// <summary>
        /// No network name is passed, so the base stores an empty string and the view hides that
        /// field.
        /// </summary>
        public OverWriteMessage(string deviceFAmily, string deviceType, string deviceName, string message, Action<IMessage> overWriteAction) : base(deviceFAmily, deviceType, deviceName, message)
        {
            _overWriteAction = overWriteAction;
        }

        public override FrameworkElement Render()
        {
            return new OverWriteMessageView
            {
                DataContext = new OverWriteMessageViewModel
                {
                    DeviceName = DeviceName,
                    DeviceNetName = DeviceNetName,
                    Icon = Icon,
                    Message = Message,
                    OverWriteCommand = new RelayCommand(() =>
                    {
                        // Passing this message lets the callback replace it in the list with the
                        // result by using it as previousMessage.
                        _overWriteAction(this);
                    })
                }
            };
        }
    }
}
