namespace Truck.Controls.Configuration.Messages.MessagesViews
{
    /// <summary>
    /// Row of the messages window; its DataContext is a InformationMessageViewModel.
    /// </summary>
    public partial class InformationMessageView
    {
        public InformationMessageView()
        {
            InitializeComponent();
        }
    }
}
