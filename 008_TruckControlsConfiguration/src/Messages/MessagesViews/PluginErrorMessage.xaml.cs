/*
 * A plain data holder for a plugin error entry, with no change notification.
 */
namespace Truck.Controls.Configuration.Messages.MessagesViews
{
    public class PluginErrorMessageViewModel
    {
        public string PluginName { get; set; }
        public string Message { get; set; }
    }
}
