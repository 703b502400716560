/*
 * A window that shows the message list held by its view model and provides the insert, replace and
 * remove operations that the service calls. Each edit holds one private lock, so edits made
 * through these methods run one at a time.
 */
using System.Collections.Generic;
using System.Windows;
using Truck.Controls.Configuration.Annotations;
using Truck.Controls.Configuration.Interfaces;
using Truck.Controls.Configuration.Messages.Business;

namespace Truck.Controls.Configuration.Messages
{
    /// <summary>
    ///     Interaction logic for MessagesView.xaml
    /// </summary>
    public partial class MessagesView : System.Windows.Window
    {
        
        /// <summary>
        /// Assumes the DataContext set in the constructor is a MessagesViewModel; any other
        /// IMessagesViewModel makes this cast throw.
        /// </summary>
        [UsedImplicitly]
        private MessagesViewModel ViewModel => (MessagesViewModel) DataContext;

        private readonly object _listAccessLock = new object();

        public MessagesView(IMessagesViewModel viewModel)
        {
            // Points the view model's Close at this window so that its OK command closes the
            // dialog.
            viewModel.Close = Close;
            DataContext = viewModel;
            Resources.Add("Data", viewModel);
            InitializeComponent();
        }

        public void ReplaceMessage(IMessage previousMessage, IMessage newMessage)
        {
            lock (_listAccessLock)
            {
                var previousIndex = ViewModel.Messages.IndexOf(previousMessage);
                ViewModel.Messages.Remove(previousMessage);
                // Example: in [A, B, C], replacing B puts the new message at index 1; replacing a
                // message not in the list puts it at index 0.
                if (previousIndex == -1) previousIndex = 0;
                ViewModel.Messages.Insert(previousIndex, newMessage);
            }
        }

        public void AddMessage(IMessage message)
        {
            lock (_listAccessLock)
            {
                // Newest first: each added message goes to the top.
                ViewModel.Messages.Insert(0, message);
            }
        }
        
        public void RemoveMessage(IMessage message)
        {
            lock (_listAccessLock)
            {
                ViewModel.Messages.Remove(message);
            }
        }

        public void RemoveMessage(int messageIndex)
        {
            lock (_listAccessLock)
            {
                // Throws if the index is outside the current list.
                ViewModel.Messages.RemoveAt(messageIndex);
            }
        }
    }
}
