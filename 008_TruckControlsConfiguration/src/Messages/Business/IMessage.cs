/*
 * IMessage supplies message text and renders it as a WPF element; IPluginMessage adds a plugin
 * name.
 */
using System.Windows;

namespace Truck.Controls.Configuration.Messages.Business
{
    public interface IMessage
    {
        string Message { get; }
        FrameworkElement Render();
    }

    public interface IPluginMessage : IMessage
    {
        string PluginName { get; }
    }
}
