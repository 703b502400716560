/*
 * Describes an item with its own settable selected flag and SelectionHelper.
 */
using System.Windows;

namespace TruckManagerPlugin.Controls.Primitives.Selector.Types
{
  public interface ISelectorItem
  {
    bool IsSelected { get; set; }

    SelectionHelper SelectionHelper { get; set; }
  }
}
