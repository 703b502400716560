using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace TruckManagerPlugin.Common
{
    /// <summary>
    /// A page or bank of a clip or playlist destination tree; banks point back to their page.
    /// </summary>
    public class DestinationNodeItem : ObservableObject
    {
        private bool _isSelected;
        private bool _expand;

        public DestinationNodeItem(int sequnceId, DestinationNodeType destinationNodeType, DestinationTypes destinationTypes)
        {
            SequnceId = sequnceId;
            DestinationNodeType = destinationNodeType;
            // Created once and never replaced, so bindings to ItemsSource keep seeing the same
            // collection.
            ItemsSource = new ObservableCollection<DestinationNodeItem>();
        }

        public int SequnceId { get; private set; }

        public DestinationNodeType DestinationNodeType { get; private set; }

        /// <summary>
        /// Banks set this to their page. It is left null on pages.
        /// </summary>
        public DestinationNodeItem ParentNodeId { get; set; }

        public ObservableCollection<DestinationNodeItem> ItemsSource { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Raised on every set, even when the value does not change.
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public bool Expand
        {
            get { return _expand; }
            set
            {
                _expand = value;
                RaisePropertyChanged(() => Expand);
            }
        }
    }
}
