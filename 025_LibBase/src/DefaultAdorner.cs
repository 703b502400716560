using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Lib.Native;

namespace Lib.Base
{
    /// <summary>
    /// Drag image: a see-through picture of the dragged element that follows the cursor, kept at
    /// the spot where it was grabbed, with the drag number in a corner when it is above zero.
    /// </summary>
    public class DefaultAdorner : Adorner
    {
        private readonly UIElement _child;
        private readonly Point _startPosition;
        private Point _mousePosition;

        /// <param name="adornedElement">Element whose adorner layer shows the image.</param>
        /// <param name="dragSource">Dragged element, drawn through a VisualBrush.</param>
        /// <param name="startPosition">Press point inside the dragged element.</param>
        /// <param name="dragNo">Number shown on the image; 0 or less shows none.</param>
        /// <param name="opacity">Opacity of the image.</param>
        public DefaultAdorner(UIElement adornedElement, UIElement dragSource, Point startPosition, int dragNo, double opacity)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            _startPosition = startPosition;

            var image = new Rectangle
            {
                Width = dragSource.RenderSize.Width,
                Height = dragSource.RenderSize.Height,
                Fill = new VisualBrush(dragSource),
                Opacity = opacity,
            };

            var grid = new Grid();
            grid.Children.Add(image);
            if (dragNo > 0)
            {
                grid.Children.Add(new TextBlock
                {
                    Text = dragNo.ToString(),
                    Foreground = Brushes.White,
                    Background = Brushes.SteelBlue,
                    Padding = new Thickness(4, 0, 4, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                });
            }
            _child = grid;
            AddVisualChild(_child);
            UpdateToMousePosition();
        }

        /// <summary>
        /// Moves the image to the cursor. The cursor is read from Win32 because WPF stops updating
        /// its mouse position while DragDrop.DoDragDrop runs.
        /// </summary>
        public void UpdateToMousePosition()
        {
            var cursor = new Win32Point();
            NativeMethodsWrapper.GetCursorPos(ref cursor);
            if (PresentationSource.FromVisual(AdornedElement) == null)
                return;
            _mousePosition = AdornedElement.PointFromScreen(new Point(cursor.X, cursor.Y));
            var layer = Parent as AdornerLayer;
            if (layer != null)
                layer.Update(AdornedElement);
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_mousePosition.X - _startPosition.X, _mousePosition.Y - _startPosition.Y));
            return result;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _child.Arrange(new System.Windows.Rect(_child.DesiredSize));
            return finalSize;
        }
    }
}
