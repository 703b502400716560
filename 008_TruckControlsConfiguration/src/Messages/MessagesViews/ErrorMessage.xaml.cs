/*
 * View model for an error entry that shows a retry button only when a retry command is set.
 */
using System.Windows;
using System.Windows.Input;

namespace Truck.Controls.Configuration.Messages.MessagesViews
{
    
    /// <summary>
    /// Interaction logic for ErrorMessage.xaml
    /// </summary>
    public sealed class ErrorMessageViewModel : MessageViewModelBase
    {
        /// <summary>
        /// Uses Hidden, which keeps the button's space; it is not re-announced when RetryAction
        /// changes, so set the command before binding.
        /// </summary>
        public Visibility ShowRetryButton => RetryAction != null ? Visibility.Visible : Visibility.Hidden;

        public ICommand RetryAction { get; set; }
    }
}
