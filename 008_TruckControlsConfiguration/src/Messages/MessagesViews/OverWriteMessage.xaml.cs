using System.Windows.Input;

namespace Truck.Controls.Configuration.Messages.MessagesViews
{

    /// <summary>
    /// Interaction logic for OverWriteMessage.xaml
    /// </summary>
    internal sealed class OverWriteMessageViewModel : MessageViewModelBase
    {
        /// <summary>
        /// Bound to the overwrite button. It runs the caller's action for this message.
        /// </summary>
        public ICommand OverWriteCommand { get; set; }
    }
}
