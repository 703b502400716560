/*
 * Holds a typed ItemsControl given at construction, plus a private mouse-capture flag.
 */
using System.Windows.Controls;

namespace Lib.Drag
{
    public class SourceContainer<TSourceContainer> where TSourceContainer : ItemsControl
    {
        private bool _isCaptureMouse;

        public TSourceContainer Source { get; private set; }

        public SourceContainer(TSourceContainer source)
        {
            Source = source;
        }
    }
}
