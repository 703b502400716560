/*
 * Shows a modal dialog through TORBETOR.Controls.MessageBox and reduces the answer to a yes/no
 * flag for the caller. The Info, Warning and Error helpers fix the caption and icon and forward to
 * the matching Show overload, so all button handling and result mapping lives in the two Show
 * methods. The captions are fixed English strings.
 */
using System.Windows;
using TORBETOR.Controls;
using Truck.Unity;

namespace Truck.Controls.Common
{
    /// <summary>
    /// Thin wrappers over TORBETOR.Controls.MessageBox that turn the dialog result into a bool. Each
    /// pair of overloads differs only in whether an owner window is passed.
    /// </summary>
    public static class MessageBoxManager
    {
        public static bool ShowInfo(string showInfo, MessageBoxButton msgBoxButton = MessageBoxButton.OK)
        {
            return Show(showInfo, "Information", MessageBoxImage.Information, msgBoxButton);
        }
        public static bool ShowWarning(string showInfo, MessageBoxButton msgBoxButton = MessageBoxButton.OK)
        {
            return Show(showInfo, "Warning", MessageBoxImage.Warning, msgBoxButton);
        }
        public static bool ShowError(string showInfo, MessageBoxButton msgBoxButton = MessageBoxButton.OK)
        {
            return Show(showInfo, "Error", MessageBoxImage.Error, msgBoxButton);
        }
        /// <summary>
        /// With the default OK button, a true result means the user confirmed the dialog. With
        /// YesNo or OkCancel, true means the affirmative choice.
        /// </summary>
        public static bool Show(string showInfo, string caption, MessageBoxImage msgBoxType, MessageBoxButton msgBoxButton = MessageBoxButton.OK)
        {
            MessageBoxResult result = TORBETOR.Controls.MessageBox.Show(showInfo, caption, msgBoxButton, msgBoxType);
            // Any result other than OK or Yes gives false, so with YesNoCancel a caller can't tell
            // No from Cancel.
            return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
        }
        public static bool ShowInfo(Window owner, string showInfo, MessageBoxButton msgBoxButton = MessageBoxButton.OK)
        {
            return Show(owner, showInfo, "Information", MessageBoxImage.Information, msgBoxButton);
        }
        public static bool ShowWarning(Window owner, string showInfo, MessageBoxButton msgBoxButton = MessageBoxButton.OK)
        {
            return Show(owner, showInfo, "Warning", MessageBoxImage.Warning, msgBoxButton);
        }
        public static bool ShowError(Window owner, string showInfo, MessageBoxButton msgBoxButton = MessageBoxButton.OK)
        {
            return Show(owner, showInfo, "Error", MessageBoxImage.Error, msgBoxButton);
        }
        public static bool Show(Window owner, string showInfo, string caption, MessageBoxImage msgBoxType, MessageBoxButton msgBoxButton = MessageBoxButton.OK)
        {
            MessageBoxResult result = TORBETOR.Controls.MessageBox.Show(owner, showInfo, caption, msgBoxButton, msgBoxType);
            return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
        }
    }
}
