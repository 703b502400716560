using System;
using System.Windows;
using System.Windows.Input;

namespace Truck.Main.Interfaces
{
    /// <summary>
    ///     Abstraction of the MainWindowViewModel
    /// </summary>
    public interface IMainWindowViewModel
        : IDisposable
          ,
          System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        ///     Gets or sets the ClosedCommand
        /// </summary>
        /// <value>
        ///     <see>ICommand</see>
        /// </value>
        ICommand ClosedCommand { get; set; }

        /// <summary>
        ///     Gets or sets the ClosingCommand
        /// </summary>
        /// <value>
        ///     <see>ICommand</see>
        /// </value>
        ICommand ClosingCommand { get; set; }

        /// <summary>
        /// The License, About and Check Updates commands each open a window from the main window.
        /// </summary>
        ICommand LicenseWindowCommand { get; set; }

        ICommand AboutWindowCommand { get; set; }

        ICommand CheckUpdatesWindowCommand { get; set; }

        /// <summary>
        /// Despite the Is prefix, this is a Visibility value, not a bool.
        /// </summary>
        Visibility IsVisibility { get; set; }
        string VersionNum { get; }



        /// <summary>
        /// The page currently hosted in the main window; replacing it swaps the visible content.
        /// </summary>
        FrameworkElement ContentControl { get; set; }

        /// <summary>
        ///     Gets a value indicating whether the current mode is Design mode.
        /// </summary>
        bool IsInDesignMode { get; }

        /// <summary>
        /// Sits beside Dispose from IDisposable; the two are separate members and may need to be
        /// called separately.
        /// </summary>
        void Cleanup();
    }
}
