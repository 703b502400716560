namespace Truck.Controls.Configuration.Messages.MessagesViews
{
    /// <summary>
    /// Row of the messages window; its DataContext is a ErrorMessageViewModel.
    /// </summary>
    public partial class ErrorMessageView
    {
        public ErrorMessageView()
        {
            InitializeComponent();
        }
    }
}
