namespace Truck.Controls.Configuration.Messages.MessagesViews
{
    /// <summary>
    /// Row of the messages window; its DataContext is a SuccessMessageViewModel.
    /// </summary>
    public partial class SuccessMessageView
    {
        public SuccessMessageView()
        {
            InitializeComponent();
        }
    }
}
