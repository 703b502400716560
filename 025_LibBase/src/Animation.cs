using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Lib.Base
{
    public static class Animation
    {
        /// <summary>
        /// Starts moving the element to the offset (x, y) from its laid-out place; see MoveAsync.
        /// </summary>
        public static void Move(UIElement element, int ms, double x, double y, FrameworkElement container)
        {
            MoveAsync(element, ms, x, y, container);
        }

        /// <summary>
        /// Animates the element's TranslateTransform (made if it has none) from where it is now to
        /// (x, y) over ms milliseconds, with the container controlling the storyboard. The target is
        /// set as the transform's own value first and the animation does not hold its end, so
        /// setting the transform directly afterwards takes effect. The task ends with the animation.
        /// </summary>
        public static Task MoveAsync(UIElement element, int ms, double x, double y, FrameworkElement container)
        {
            var transform = element.RenderTransform as TranslateTransform;
            if (transform == null || transform.IsFrozen)
            {
                transform = new TranslateTransform();
                element.RenderTransform = transform;
            }

            var duration = new Duration(TimeSpan.FromMilliseconds(ms));
            var moveX = new DoubleAnimation(transform.X, x, duration) { FillBehavior = FillBehavior.Stop };
            var moveY = new DoubleAnimation(transform.Y, y, duration) { FillBehavior = FillBehavior.Stop };
            transform.X = x;
            transform.Y = y;

            Storyboard.SetTarget(moveX, element);
            Storyboard.SetTargetProperty(moveX, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
            Storyboard.SetTarget(moveY, element);
            Storyboard.SetTargetProperty(moveY, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));

            var storyboard = new Storyboard();
            storyboard.Children.Add(moveX);
            storyboard.Children.Add(moveY);

            var completion = new TaskCompletionSource<bool>();
            storyboard.Completed += (sender, e) => completion.TrySetResult(true);
            storyboard.Begin(container, HandoffBehavior.SnapshotAndReplace);
            return completion.Task;
        }
    }
}
