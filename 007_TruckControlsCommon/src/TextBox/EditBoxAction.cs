using System;

namespace Truck.Controls.Common.TextBox
{
    /// <summary>
    /// Holds the action a ClickEditBox registers to take focus off its edit box, so that clicks
    /// elsewhere (main window, configuration view) end editing. Until a ClickEditBox exists the
    /// action does nothing.
    /// </summary>
    public class EditBoxAction
    {
        private static readonly EditBoxAction instance = new EditBoxAction();

        public static EditBoxAction Instance
        {
            get { return instance; }
        }

        private EditBoxAction()
        {
            FocusAction = () => { };
        }

        public Action FocusAction { get; set; }
    }
}
