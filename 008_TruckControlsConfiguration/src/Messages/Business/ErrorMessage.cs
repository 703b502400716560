/*
 * Describes a failed device operation and renders it as an ErrorMessageView whose view model
 * carries the device name, network name, icon, text and an optional retry command.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using Truck.Controls.Configuration.Messages.MessagesViews;

namespace Truck.Controls.Configuration.Messages.Business
{
    internal sealed class ErrorMessage : MessageBase 
    {
        /// <summary>
        /// Optional; when it is null no command is built and the view model hides the retry button.
        /// </summary>
        private readonly Action<IMessage> _retryAction;

        public ErrorMessage(string deviceFAmily, string deviceType, string deviceName, string deviceNetName, string message, Action<IMessage> retryAction = null) : base(deviceFAmily, deviceType, deviceName, deviceNetName, message)
        {
            _retryAction = retryAction;
        }

        /// <summary>
        /// No network name is passed, so the base stores an empty string and the view collapses
        /// that field.
        /// </summary>
        public ErrorMessage(string deviceFAmily, string deviceType, string deviceName, string message, Action<IMessage> retryAction = null) : base(deviceFAmily, deviceType, deviceName, message)
        {
            _retryAction = retryAction;
        }

        public override FrameworkElement Render()
        {
            // Each call builds a new view and view model; the retry command hands this message to
            // the callback, so the caller can pass it back as previousMessage and put the outcome
            // in the same place.
            return new ErrorMessageView
            {
                DataContext = new ErrorMessageViewModel
                {
                    DeviceName = DeviceName,
                    DeviceNetName = DeviceNetName,
                    Icon = Icon,
                    Message = Message,
                    RetryAction = _retryAction == null ? null : new RelayCommand(() => { _retryAction(this); })
                }
            };
        }
    }
}
