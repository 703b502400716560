/*
 * Shows device messages in a single modal list window that is resolved lazily from the Unity
 * container. Each Show method creates a message with an empty device family. The message is
 * inserted at the top of the list or, when previousMessage is given, put in that message's place.
 * The first call opens the window with ShowDialog and blocks until it closes; calls made while it
 * is open, such as from a retry callback, only update the list.
 */
using System;
using Unity;
using Truck.Controls.Configuration.Interfaces;
using Truck.Controls.Configuration.Messages.Business;

namespace Truck.Controls.Configuration.Messages
{
    /// <summary>
    /// Message Service
    /// </summary>
    public class MessagesService : IMessagesService
    {
        private readonly IUnityContainer _container;
        private MessagesView _messageForm;

        /// <summary>
        /// Resolved on first use and again after each close, because ShowMessageForm clears the
        /// field.
        /// </summary>
        private MessagesView MessageForm => _messageForm ?? (_messageForm = _container.Resolve<MessagesView>());

        public MessagesService(IUnityContainer container)
        {
            _container = container;
        }

        public void ShowSuccessMessage(string deviceType, string deviceName, string deviceNetName, string message, IMessage previousMessage = null)
        {
            ShowMessage(new SuccessMessage(string.Empty, deviceType, deviceName, deviceNetName, message), previousMessage);
        }

        public void ShowErrorMessage(string deviceType, string deviceName, string deviceNetName, string message, Action<IMessage> retryAction = null,
            IMessage previousMessage = null)
        {
            ShowMessage(new ErrorMessage(string.Empty, deviceType, deviceName, deviceNetName, message, retryAction), previousMessage);
        }

        public void ShowOverWriteMessage(string deviceType, string deviceName, string deviceNetName, string message, Action<IMessage> overWriteAction,
            IMessage previousMessage = null)
        {
            ShowMessage(new OverWriteMessage(string.Empty, deviceType, deviceName, deviceNetName, message, overWriteAction), previousMessage);
        }
        
        private void ShowMessage(IMessage message, IMessage previousMessage = null)
        {
            if (previousMessage != null)
            {
                MessageForm.ReplaceMessage(previousMessage, message);
                ShowMessageForm();
                return;
            }

            MessageForm.AddMessage(message);
            ShowMessageForm();
        }

        private void ShowMessageForm()
        {
            // A loaded window is already showing, and calling ShowDialog on it again would throw,
            // so only the list changes.
            if (MessageForm.IsLoaded)
            {
                return;
            }

            MessageForm.ShowDialog();
            // Cleared once the dialog closes, so the next message resolves the window from the
            // container again and starts a new list.
            _messageForm = null;
        }
    }

}
