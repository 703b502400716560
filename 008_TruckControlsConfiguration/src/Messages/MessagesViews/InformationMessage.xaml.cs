namespace Truck.Controls.Configuration.Messages.MessagesViews
{
    /// <summary>
    /// Interaction logic for InformationMessage.xaml
    /// </summary>
    public sealed class InformationMessageViewModel : MessageViewModelBase
    {
       
    }
}
