/*
 * Registers DropDownOpening as a bubbling routed event with a CLR add/remove wrapper; each click
 * raises that event and then shows the button's ContextMenu anchored beneath it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TruckManagerPlugin.Controls.Primitives
{
    /// <summary>
    /// A button that opens its ContextMenu below itself; DropDownOpening is raised first, so a
    /// handler can fill the menu.
    /// </summary>
    public class DropDownButton : Button
    {
        public static readonly RoutedEvent DropDownOpeningEvent = EventManager.RegisterRoutedEvent(
            "DropDownOpening", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        public event RoutedEventHandler DropDownOpening
        {
            add { AddHandler(DropDownOpeningEvent, value); }
            remove { RemoveHandler(DropDownOpeningEvent, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            // Raised before the menu opens, so items a handler adds here are in the menu when it
            // appears; because it bubbles, an ancestor can handle it too.
            RaiseEvent(new RoutedEventArgs(DropDownOpeningEvent, this));
            // With no ContextMenu set, a click only raises the event.
            if (ContextMenu != null)
            {
                // Target and placement are set before IsOpen on each click, so the menu opens
                // below this button instead of at the mouse position.
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.IsOpen = true;
            }
        }
    }
}
