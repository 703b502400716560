/*
 * Sets up a configuration panel: it starts localization and styles, builds the XAML tree, sets a
 * new MainViewModel as its DataContext, then fills the label texts from the localization
 * resources. A one-second DispatcherTimer raises a heartbeat counter that callers read through
 * GetHeartBeatCount, so the count only grows while the UI dispatcher is handling ticks. The Apply
 * button calls a delegate the owner supplies, and opening the drop-down queues a server-list
 * refresh on the UI dispatcher.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;
using TruckManagerPlugin.Common.ResourceLoader;
using TruckManagerPlugin.Controls.Themes;

namespace PRIRORIO.Plugins.Truck
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Grows by one per timer tick; a value that stops growing means ticks are no longer being
        /// handled on the UI thread.
        /// </summary>
        private int _heartBeatCount;

        /// <summary>
        /// Only the owner sets this (Plugin sets it to ApplyConfiguration(false)); while it is null
        /// the Apply button does nothing.
        /// </summary>
        public System.Action ApplaySetting { private get; set; }
        private MainViewModel _dataViewModel;

        public MainView()
        {
            // Localization is set up first because InitUiText reads from it below.
            LanguageResourceManager.Instance.Initailization(DispatcherHelper.UIDispatcher);
            StyleLoadHelper.instance.LoadStyle(this);
            InitializeComponent();

            InitCrashProofTimer();

            // Stored in DataContext; the getter casts DataContext back, so a DataContext of
            // another type would make that cast throw.
            DataViewModel = new MainViewModel();
            InitUiText();
        }

        private void InitUiText()
        {
            // Each call passes a resource key and the fallback text to use.
            tbSelectMode.Text = LanguageResourceManager.Instance.LocalizationResource("SelectMode", "Select Mode:");
            tbServerAndRemote.Text = LanguageResourceManager.Instance.LocalizationResource("ServerAndRemote", "Server And Remote:");
            tbClipDestination.Text = LanguageResourceManager.Instance.LocalizationResource("ClipDestination", "Clip destination:");
            tbPlayListDestination.Text = LanguageResourceManager.Instance.LocalizationResource("PlayListDestination", "PlayList destination:");
        }
        public MainViewModel DataViewModel
        {
            get { return (MainViewModel)DataContext; }
            private set { DataContext = value; }
        }



        private void InitCrashProofTimer()
        {
            var dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new System.TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
        }

        void dispatcherTimer_Tick(object sender, System.EventArgs e)
        {
            _heartBeatCount++;
        }

        public int GetHeartBeatCount()
        {
            return _heartBeatCount;
        }

        private void ApplySetting_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ApplaySetting != null)
            {
                ApplaySetting();
            }
        }

        private void DropDownButton_DropDownOpening(object sender, System.Windows.RoutedEventArgs e)
        {
            // Queued on the UI dispatcher; Plugin.OnConfigurationPanelVisible triggers the same
            // refresh.
            DispatcherHelper.RunAsync(DataViewModel.GetXTServerList);
        }
    }
}
