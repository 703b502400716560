/*
 * An error tied to a plugin rather than a device. It does not derive from MessageBase, holds only
 * a plugin name and text, and renders as a PluginErrorMessageView.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Truck.Controls.Configuration.Messages.MessagesViews;

namespace Truck.Controls.Configuration.Messages.Business
{
    public class PluginErrorMessage : IPluginMessage, IMessage
    {
        public string PluginName { get; set; }
        public string Message { get; private set; }

        public PluginErrorMessage(string pluginName, string message)
        {
            PluginName = pluginName;
            Message = message;
        }

        public FrameworkElement Render()
        {
            // The values are copied into a view model that has no change notification, so later
            // edits to this message do not reach a view that is already rendered.
            return new PluginErrorMessageView()
            {
                DataContext = new PluginErrorMessageViewModel()
                {
                    PluginName = PluginName,
                    Message = Message
                }
            };
        }
    }
}
