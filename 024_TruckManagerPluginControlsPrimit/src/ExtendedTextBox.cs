/*
 * A WPF text box that forwards its key, focus, mouse-down and text-change events to an attached
 * MaskedTextBox, which holds the masking logic. With no MaskedTextBox set, it behaves like a plain
 * text box. While it has focus and a MaskedTextBox is set, it also listens to the window's mouse
 * wheel and turns each scroll into a spin up or down.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TruckManagerPlugin.Controls.Primitives
{
    public class ExtendedTextBox : TextBox
    {
        static ExtendedTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedTextBox), new FrameworkPropertyMetadata(typeof(ExtendedTextBox)));
        }

        public ExtendedTextBox()
        {
            // Turns off input method composition for this box, so characters arrive through key
            // events rather than an input method editor.
            InputMethod.SetIsInputMethodEnabled(this, false);
            TextChanged += ExtendedTextBox_TextChanged;
        }

        /// <summary>
        /// Only the owner can read this; each handler below checks it for null before delegating,
        /// except the wheel handler, which is attached only while it is set.
        /// </summary>
        public MaskedTextBox MaskedTextBox { private get; set; }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            ProcessKeyDown(e);
            base.OnKeyDown(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (MaskedTextBox == null)
            {
                base.OnLostFocus(e);
                return;
            }
            MaskedTextBox.TextBox_LostFocus();

            Window window = Window.GetWindow(this);
            if (window != null)
            {
                // Removes the handler added in OnGotFocus, so wheel scrolling stops spinning
                // values once focus leaves.
                window.MouseWheel -= OnRootVisualMouseWheel;
            }
            base.OnLostFocus(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (MaskedTextBox == null)
            {
                return;
            }
            MaskedTextBox.TextBox_GotFocus();

            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.MouseWheel += OnRootVisualMouseWheel;
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (MaskedTextBox == null)
            {
                return;
            }
            MaskedTextBox.TextBox_MouseLeftButtonDown();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Runs after the base preview handling, while OnKeyDown calls it before the base.
            ProcessKeyDown(e);
        }

        void OnRootVisualMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive delta, such as +120 for one notch rolled away from the user, spins up;
            // zero or a negative delta spins down.
            MaskedTextBox.HandleSpinBehavior(e.Delta > 0);
        }

        void ExtendedTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (MaskedTextBox == null)
            {
                return;
            }
            MaskedTextBox.TextBox_TextChanged();
        }

        void ProcessKeyDown(KeyEventArgs e)
        {
            if (MaskedTextBox == null)
            {
                return;
            }

            MaskedTextBox.TextBox_KeyDown(e);
        }
    }
}
