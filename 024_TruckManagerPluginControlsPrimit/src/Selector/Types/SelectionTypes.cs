namespace TruckManagerPlugin.Controls.Primitives.Selector.Types
{
    /// <summary>
    /// The items a selection behavior chooses (ISelectionBehavior); no member is used yet.
    /// </summary>
    public class SelectionState
    {
    }

    /// <summary>
    /// The keyboard modifiers a selection behavior reads; no member is used yet.
    /// </summary>
    public class KeyboardModifiersState
    {
    }

    /// <summary>
    /// Selection helper an ISelectorItem carries; no member is used yet.
    /// </summary>
    public class SelectionHelper
    {
    }
}
