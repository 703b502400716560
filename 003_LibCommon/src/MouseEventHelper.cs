/*
 * Attached properties for WPF elements that run a handler on a left click (press and release over
 * the element). A handler or command runs on a double click (two presses within MaxClickInterval).
 * Property-changed callbacks subscribe static mouse handlers to the element, and those handlers
 * read the attached values back from the sender. The press state and last press time are static
 * fields, so every element using these properties shares them.
 */
using System.Windows;
using System.Windows.Input;
using System;

namespace Lib.Common
{
    public class MouseEventHelper
    {
        /// <summary>
        /// Milliseconds allowed between two presses for them to count as a double click; the
        /// comparison is inclusive.
        /// </summary>
        const int MaxClickInterval = 200;

        #region Click

        public static readonly DependencyProperty ClickProperty = DependencyProperty.RegisterAttached("Click", typeof(MouseButtonEventHandler), typeof(MouseEventHelper), new PropertyMetadata(OnClickChanged));

        public static MouseButtonEventHandler GetClick(DependencyObject obj)
        {
            return (MouseButtonEventHandler)obj.GetValue(ClickProperty);
        }

        public static void SetClick(DependencyObject obj, MouseButtonEventHandler value)
        {
            obj.SetValue(ClickProperty, value);
        }

        /// <summary>
        /// Hooks down, up, enter and leave, so a release counts only when the press began on an
        /// element and the pointer is over it at release.
        /// </summary>
        private static void OnClickChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            UIElement ele = obj as UIElement;
            if (ele != null)
            {
                ele.MouseLeftButtonDown += new MouseButtonEventHandler(ElementClickMouseLeftButtonDown);
                ele.MouseLeftButtonUp += new MouseButtonEventHandler(ElementClickMouseLeftButtonUp);
                ele.MouseEnter += ElementMouseEnter;
                ele.MouseLeave += ElementMouseLeave;
            }
        }

        /// <summary>
        /// Null means no press in progress, true means pressed with the pointer inside, false means
        /// pressed but the pointer has left. Enter and leave only switch between true and false, so
        /// moving with the button up changes nothing.
        /// </summary>
        static bool? _isMouseClickDown;
        static void ElementMouseEnter(object sender, MouseEventArgs e)
        {
            if (_isMouseClickDown == false) 
                _isMouseClickDown = true;
        }
        static void ElementMouseLeave(object sender, MouseEventArgs e)
        {
            if (_isMouseClickDown == true) 
                _isMouseClickDown = false;
        }
        static void ElementClickMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isMouseClickDown = true;
        }

        /// <summary>
        /// Fires the Click value only when the state is true, so press, leave, re-enter, release
        /// still clicks; the state is then cleared to null either way.
        /// </summary>
        static void ElementClickMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isMouseClickDown == true)
            {
                if (((UIElement)sender).GetValue(ClickProperty) is MouseButtonEventHandler handler)
                {
                    handler(sender, e);
                }             
            }
            _isMouseClickDown = null;
        } 
        #endregion


        #region MouseDoubleClickCommand 
        public static readonly DependencyProperty MouseDoubleClickProperty = DependencyProperty.RegisterAttached("MouseDoubleClick", typeof(MouseButtonEventHandler), typeof(MouseEventHelper), new PropertyMetadata(OnMouseDoubleClickChanged));

        public static MouseButtonEventHandler GetMouseDoubleClick(DependencyObject obj)
        {
            return (MouseButtonEventHandler)obj.GetValue(MouseDoubleClickProperty);
        }

        public static void SetMouseDoubleClick(DependencyObject obj, MouseButtonEventHandler value)
        {
            obj.SetValue(MouseDoubleClickProperty, value);
        }

        public static readonly DependencyProperty MouseDoubleClickCommandProperty = DependencyProperty.RegisterAttached("MouseDoubleClickCommand", typeof(ICommand), typeof(MouseEventHelper), new PropertyMetadata(OnMouseDoubleClickChanged));

        public static ICommand GetMouseDoubleClickCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MouseDoubleClickCommandProperty);
        }

        public static void SetMouseDoubleClickCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MouseDoubleClickCommandProperty, value);
        }


        /// <summary>
        /// Shared by both double-click properties; removing before adding keeps one subscription
        /// when both are set or a value changes.
        /// </summary>
        private static void OnMouseDoubleClickChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement ele = obj as FrameworkElement;
            if (ele != null)
            {
                ele.MouseLeftButtonDown -= new MouseButtonEventHandler(ElementMouseLeftButtonDown);
                ele.MouseLeftButtonDown += new MouseButtonEventHandler(ElementMouseLeftButtonDown);
            }
        }

        /// <summary>
        /// Time of the previous unpaired press, shared across all elements.
        /// </summary>
        static DateTime? _lastClickTime;
        private static void ElementMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Example: presses at 0, 150 and 300 ms. The second is within 200 ms and fires. The
            // reset to null then makes the third start a new pair instead of firing again.
            if (_lastClickTime != null && (DateTime.Now - _lastClickTime.Value).TotalMilliseconds <= MaxClickInterval)
            {
                if (((UIElement)sender).GetValue(MouseDoubleClickProperty) is MouseButtonEventHandler handler)
                {
                    handler(sender, e);
                }

                // The command receives the sender element as its parameter and runs only if
                // CanExecute allows; the handler and the command can both fire for the same double
                // click.
                var command = ((UIElement)sender).GetValue(MouseDoubleClickCommandProperty) as ICommand;
                if (command != null)
                {
                    if (command.CanExecute(sender))
                    {
                        command.Execute(sender);
                    }
                }

                _lastClickTime = null;
            }
            else
            {
                _lastClickTime = DateTime.Now;
            }
        } 
        #endregion
    }
}
