/*
 * Exposes a selector's current index, item and value read-only, with a WPF SelectionChanged event.
 */
using System.Windows.Controls;

namespace TruckManagerPlugin.Controls.Primitives.Selector.Types
{
  public interface ISelector
  {
    int SelectedIndex { get; }

    object SelectedItem { get; }

    object SelectedValue { get; }

    event SelectionChangedEventHandler SelectionChanged;
  }
}
