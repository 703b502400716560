namespace TruckManagerPlugin.Controls.Primitives.Selector.Types
{
    /// <summary>
    /// The items a selection behavior chooses (ISelectionBehavior).
    /// </summary>
    public class SelectionState
    {
    }

    /// <summary>
    /// The keyboard modifiers a selection behavior reads.
    /// </summary>
    public class KeyboardModifiersState
    {
    }

    /// <summary>
    /// Selection helper an ISelectorItem carries.
    /// </summary>
    public class SelectionHelper
    {
    }
}
