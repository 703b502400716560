namespace Truck.Controls.Configuration.Messages.MessagesViews
{
    /// <summary>
    /// Row of the messages window; its DataContext is a OverWriteMessageViewModel.
    /// </summary>
    public partial class OverWriteMessageView
    {
        public OverWriteMessageView()
        {
            InitializeComponent();
        }
    }
}
