/*
 * Lets selection code list items, map containers to data items, test selectability and set the
 * collection view's current item.
 */
using System.Collections;
using System.Windows;

namespace TruckManagerPlugin.Controls.Primitives.Selector.Types
{
  public interface ISelectorInteraction
  {
    bool IsDefaultCollectionView { get; }

    IEnumerable GetItems();

    object GetDataItem(UIElement container);

    bool IsItemSelectable(object item);

    void MoveCurrentItemInCollectionView(object item);
  }
}
