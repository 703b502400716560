using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lib.Drag
{
    public partial class MoveItem<TSourceObject, TDataContext> where TSourceObject : ContentControl
    {
        /// <summary>
        /// The element's render transform, which Animation.Move animates; made when the element has
        /// none.
        /// </summary>
        public TranslateTransform TranslateTransform
        {
            get
            {
                var transform = SourceObject.RenderTransform as TranslateTransform;
                if (transform == null || transform.IsFrozen)
                {
                    transform = new TranslateTransform();
                    SourceObject.RenderTransform = transform;
                }
                return transform;
            }
        }

        /// <summary>
        /// Same reset as MoveResetAsync, applied at once: any running move is dropped.
        /// </summary>
        public void MoveResetWithoutAnimation()
        {
            Index = OriginalIndex;
            Top = _originalTop;
            _offsetY = 0;

            TranslateTransform.BeginAnimation(TranslateTransform.YProperty, null);
            TranslateTransform.Y = _offsetY;
        }
    }
}
