using System;
using System.Windows;

namespace Lib.Drag
{
    /// <summary>
    /// Accepts drags whose data holds one of the given formats under a provider (DataProviderBase
    /// puts itself under its format). A drop raises Droped with the provider's dragged element,
    /// the provider and its DragData.
    /// </summary>
    public class DataConsumerBase<TSourceObject> : IDataConsumer
        where TSourceObject : class
    {
        private readonly string[] _dataFormats;

        /// <param name="dataFormats">Formats to accept, tried in this order.</param>
        public DataConsumerBase(params string[] dataFormats)
        {
            _dataFormats = dataFormats ?? new string[0];
        }

        public event EventHandler<ConsumerDropedEventArgs<TSourceObject>> Droped;

        /// <summary>
        /// Entering decides the cursor the same way as moving over the target.
        /// </summary>
        public virtual void DropTarget_DragEnter(object sender, DragEventArgs e)
        {
            DropTarget_DragOver(sender, e);
        }

        public virtual void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            var provider = GetProvider(e);
            if (provider != null)
            {
                e.Effects = provider.AllowedEffects;
                e.Handled = true;
            }
            OnDragOver(sender, e);
        }

        public virtual void DropTarget_Drop(object sender, DragEventArgs e)
        {
            var provider = GetProvider(e);
            if (provider == null)
                return;

            e.Effects = provider.AllowedEffects;
            e.Handled = true;
            OnDroped(sender, new ConsumerDropedEventArgs<TSourceObject>(provider.SourceObject as TSourceObject, provider, provider.DragData, e));
        }

        public virtual void DropTarget_DragLeave(object sender, DragEventArgs e)
        {
            OnDragLeave(sender, e);
        }

        /// <summary>
        /// A drag that no consumer has taken shows the no-drop cursor.
        /// </summary>
        protected void OnDragOver(object sender, DragEventArgs e)
        {
            if (!e.Handled)
                e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Subclasses release what they hold for the drag here; the base holds nothing.
        /// </summary>
        protected virtual void OnDragLeave(object sender, DragEventArgs e)
        {
        }

        protected virtual void OnDroped(object sender, ConsumerDropedEventArgs<TSourceObject> e)
        {
            var eh = Droped;
            if (eh != null) eh(sender, e);
        }

        /// <summary>
        /// The data under the first accepted format present, or null.
        /// </summary>
        protected object GetData(DragEventArgs e)
        {
            foreach (var format in _dataFormats)
            {
                if (e.Data.GetDataPresent(format))
                    return e.Data.GetData(format);
            }
            return null;
        }

        protected IDataProvider GetProvider(DragEventArgs e)
        {
            return GetData(e) as IDataProvider;
        }
    }
}
