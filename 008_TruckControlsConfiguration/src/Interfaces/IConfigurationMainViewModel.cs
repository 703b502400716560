/*
 * Contract for the configuration main window's view model. It exposes commands for mode changes,
 * list and splitter dragging, saving, import and export (including CSV), creating, editing and
 * checking configurations, apply-all, and automatic and manual association. It also exposes
 * bindable state for layout sizes, grid lengths, visibility, busy status and the selected widget,
 * plus teardown members and change notification.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Truck.Controls.Configuration.PopWindow;
using Truck.Controls.Configuration.Window;
using Truck.Controls.Configuration.Widget;

namespace Truck.Controls.Configuration.Interfaces
{
    public interface IConfigurationMainViewModel
    {
        ICommand ModeSelectionChangedCommand { get; set; }
        ICommand ItemPreviewMouseDown { get; set; }
        ICommand ItemDragOver { get; set; }
        ICommand ListBoxOnLoaded { get; set; }
        ICommand SplitterDragStartedCommand { get; set; }
        ICommand SplitterDragCompletedCommand { get; set; }
        bool ModeEnable { get; set; }
        /// <summary>
        /// Commands declared get-only, like this one and the save, import and export commands, need
        /// only a getter in implementations, while the rest must also be settable.
        /// </summary>
        ICommand ApplyAllCommand { get; }
        ICommand OpenSetupMenu { get; set; }
        ICommand SaveCommand { get; }
        ICommand ExportCommand { get; }
        ICommand ExportToCsvCommand { get; }
        ICommand ImportFromCsvCommand { get; }
        ICommand ImportCommand { get; }
        ICommand EditConfigCommand { get; set; }
        ICommand CheckConfigCommand { get; set; }
        ICommand RightPanelCommand { get; set; }
        ICommand NewConfigCommand { get; set; }
        ICommand ExecuteCustomCommand { get; set; }
        ICommand AutoAssociateCommand { get; set; }
        ICommand ManualAssociateCommand { get; set; }
        ICommand MouseEnterCommand { get; set; }
        ICommand MouseLeaveCommand { get; set; }
        ICommand UploadKeywordFileCommand { get; set; }
        ApplyAll ApplyAllWindow { get; set; }
        ICommand AdaptButtonsIconsCommand { get; set; }
        ICommand DeployDiscoveryServiceCommand { get; set; }
        bool ApplyAllIsEnable { get; set; }
        bool ConfigNameIsValid { get; set; }
        string ConfigNameInTitle { get; set; }
        bool IsBusy { get; set; }
        FrameworkElement View { get; set; }
        double MaxWidth { get; set; }
        double MinWidth { get; set; }
        GridLength RightGridLenth { get; set; }
        bool ToggleChecked { get; set; }
        UserControl SelectItemControl { get; set; }
        ObservableCollection<UserControl> CollectionUserControls { get; set; }
        Grid FlatUserControl { get; set; }
        bool OfflineButtonEditable { get; set; }
        string AssociateMenuTooltip { get; set; }
        Visibility ManualAssociateButtonVisibility { get; set; }
        Visibility AutoAssociateButtonVisibility { get; set; }
        Visibility ThrumbVisibility { get; set; }
        Visibility FlatVisibility { get; set; }
        Visibility ButtonLabelVisibility { get; set; }
        /// <summary>
        /// The selection is typed as the widget view model base, not as raw device data.
        /// </summary>
        WidgetViewModelBase SelectedCommonData { get; set; }
        bool IsInDesignMode { get; }
        /// <summary>
        /// Dispose and Cleanup are separate teardown members, and the interface sets no order
        /// between them.
        /// </summary>
        void Dispose();
        void Cleanup();
        /// <summary>
        /// Declared here so that code holding only this interface can subscribe to property change
        /// notifications.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
        ResizeWindowUnity ResizeWindowUnity { get; set; }
    }
}
