namespace Truck.Controls.Configuration.Messages.MessagesViews
{
    /// <summary>
    /// Interaction logic for SuccessMessage.xaml
    /// </summary>
    internal sealed class SuccessMessageViewModel : MessageViewModelBase
    {

    }
}
