namespace Truck.Controls.Configuration.Messages.MessagesViews
{
    /// <summary>
    /// Row of the messages window; its DataContext is a PluginErrorMessageViewModel.
    /// </summary>
    public partial class PluginErrorMessageView
    {
        public PluginErrorMessageView()
        {
            InitializeComponent();
        }
    }
}
