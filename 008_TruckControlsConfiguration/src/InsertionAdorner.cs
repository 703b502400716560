using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Truck.Controls.Configuration
{
    /// <summary>
    /// Drag marker: a line with two small triangles on the side of the hovered item where the
    /// dragged item will be inserted (IsInFirstHalf: before it).
    /// </summary>
    public class InsertionAdorner : Adorner
    {
        private static readonly Pen LinePen = CreatePen();
        private readonly bool _isSeparatorVertical;
        private readonly AdornerLayer _adornerLayer;

        /// <param name="adornedElement">The hovered item.</param>
        /// <param name="isSeparatorVertical">True for items in a row (the line is drawn on the
        /// left or right edge), false for items in a column (top or bottom edge).</param>
        /// <param name="adornerLayer">The layer the marker is added to.</param>
        public InsertionAdorner(UIElement adornedElement, bool isSeparatorVertical, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            _isSeparatorVertical = isSeparatorVertical;
            _adornerLayer = adornerLayer;
            IsHitTestVisible = false;
            if (_adornerLayer != null)
            {
                _adornerLayer.Add(this);
            }
        }

        public bool IsInFirstHalf { get; set; }

        public void Detach()
        {
            if (_adornerLayer != null)
            {
                _adornerLayer.Remove(this);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = AdornedElement.RenderSize;
            Point start;
            Point end;
            if (_isSeparatorVertical)
            {
                var x = IsInFirstHalf ? 0 : size.Width;
                start = new Point(x, 0);
                end = new Point(x, size.Height);
            }
            else
            {
                var y = IsInFirstHalf ? 0 : size.Height;
                start = new Point(0, y);
                end = new Point(size.Width, y);
            }
            drawingContext.DrawLine(LinePen, start, end);
            DrawTriangle(drawingContext, start, _isSeparatorVertical ? 90 : 0);
            DrawTriangle(drawingContext, end, _isSeparatorVertical ? -90 : 180);
        }

        private static void DrawTriangle(DrawingContext drawingContext, Point origin, double angle)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(new Point(0, 5), true, true);
                context.LineTo(new Point(0, -5), false, false);
                context.LineTo(new Point(5, 0), false, false);
            }
            drawingContext.PushTransform(new TranslateTransform(origin.X, origin.Y));
            drawingContext.PushTransform(new RotateTransform(angle));
            drawingContext.DrawGeometry(LinePen.Brush, null, geometry);
            drawingContext.Pop();
            drawingContext.Pop();
        }

        private static Pen CreatePen()
        {
            var pen = new Pen(Brushes.DodgerBlue, 2);
            pen.Freeze();
            return pen;
        }
    }
}
