/*
 * Contract for success, error and overwrite messages about a device, given by type, name and net
 * name; error and overwrite messages take an IMessage callback, and each can take a previous
 * message.
 */
using System;
using Truck.Controls.Configuration.Messages.Business;

namespace Truck.Controls.Configuration.Interfaces
{
    public interface IMessagesService
    {
        void ShowSuccessMessage(string deviceType, string deviceName, string deviceNetName, string message, IMessage previousMessage = null);
        void ShowErrorMessage(string deviceType, string deviceName, string deviceNetName, string message, Action<IMessage> retryAction = null, IMessage previousMessage = null);
        void ShowOverWriteMessage(string deviceType, string deviceName, string deviceNetName, string message, Action<IMessage> overWriteAction, IMessage previousMessage = null);
    }
}
