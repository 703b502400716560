// Stand-in for TORBETOR.Controls.MessageBox, the styled message box of the maker's WPF control
// library (not on any registry). Only the Show overloads TruckManager calls; each hands on to
// System.Windows.MessageBox and returns the user's choice.
using System.Windows;

namespace TORBETOR.Controls
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
        }

        /// <summary>
        /// Shown modal to the owner window; without an owner it is shown like the ownerless overload
        /// (WPF's owner overload refuses a null window).
        /// </summary>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            if (owner == null)
            {
                return Show(messageBoxText, caption, button, icon);
            }

            return System.Windows.MessageBox.Show(owner, messageBoxText, caption, button, icon);
        }
    }
}
