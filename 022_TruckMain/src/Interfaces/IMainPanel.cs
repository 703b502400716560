using System;
using System.Windows;

namespace Truck.Main.Interfaces
{
    /// <summary>
    /// The panel the main window shows as its content.
    /// </summary>
    public interface IMainPanel : IDisposable
    {
        FrameworkElement GetFrameworkElement();
    }
}
