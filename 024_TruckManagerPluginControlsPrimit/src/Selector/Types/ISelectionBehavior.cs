/*
 * Declares a pluggable selection policy that turns a SelectionState into the items to select, with
 * a separate path for user interaction.
 */
namespace TruckManagerPlugin.Controls.Primitives.Selector.Types
{
  public interface ISelectionBehavior
  {
    bool CanSelectMultiple { get; }

    SelectionState GetItemsForSelection(SelectionState selectionState);

    SelectionState GetItemsForSelectionOnUserInteraction(SelectionState selectionState);

    KeyboardModifiersState GetKeyboardModifiersState();
  }
}
