/*
 * A combo box item subclass that makes WPF look up its default style by its own type instead of
 * ComboBoxItem's.
 */
using System.Windows.Controls;

namespace TruckManagerPlugin.Controls.Primitives
{
    public class ComboBoxItemExtension : ComboBoxItem
    {
        static ComboBoxItemExtension()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBoxItemExtension), new System.Windows.FrameworkPropertyMetadata(typeof(ComboBoxItemExtension)));
        }
    }
}
