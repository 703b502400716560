using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Truck.Controls.Common;
using Truck.Controls.Configuration.Interfaces;
using Truck.Unity;
using Truck.Unity.Configuration.Lib.Updates.Interfaces;

namespace Truck.Controls.Configuration.Window
{
    /// <summary>
    /// Class CheckUpdatesViewModel.
    /// </summary>
    /// <seealso cref="GalaSoft.MvvmLight.ViewModelBase" />
    /// <seealso cref="ICheckUpdatesWindowViewModel" />
    public class CheckUpdatesWindowViewModel : ViewModelBase, ICheckUpdatesWindowViewModel
    {
        #region private properties

        /// <summary>
        /// The update helper
        /// </summary>
        private readonly IUpdateHelper _updateHelper;

        /// <summary>
        /// The desktop dir path
        /// </summary>
        private readonly string _desktopDir =
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        /// <summary>
        /// The updates messages list
        /// </summary>
        private ObservableCollection<CheckUpdatesWindowModel> _updatesMessagesList = new ObservableCollection<CheckUpdatesWindowModel>();

        /// <summary>
        /// The _download in progress
        /// </summary>
        private int _downloadInProgress;

        /// <summary>
        /// The _download is cancelled
        /// </summary>
        private bool _pluginDownloadCancelled;

        /// <summary>
        /// The _download is cancelled
        /// </summary>
        private bool _applicationDownloadCancelled;

        /// <summary>
        /// The close button enabled
        /// </summary>
        private bool _closeButtonEnabled = true;

        #endregion

        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckUpdatesWindowViewModel" /> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <param name="updateHelper">The update helper.</param>
        public CheckUpdatesWindowViewModel(Dispatcher dispatcher, IUpdateHelper updateHelper)
        {
            // Stored before InitCommand and InitData run, since the commands built there capture
            // the update helper.
            _updateHelper = updateHelper;
            Dispatcher = dispatcher;
            InitCommand();
            InitData();
        }

        /// <summary>
        /// Gets or sets the close action.
        /// </summary>
        /// <value>The close action.</value>
        public Action CloseAction { get; set; }

        /// <summary>
        /// Gets or sets the close command.
        /// </summary>
        /// <value>The close command.</value>
        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// Gets or sets the update from file command.
        /// </summary>
        /// <value>The update from file command.</value>
        public ICommand UpdateFromFileCommand { get; set; }

        /// <summary>
        /// Gets or sets the check for updates command.
        /// </summary>
        /// <value>The check for updates command.</value>
        public ICommand CheckForUpdatesCommand { get; set; }

        /// <summary>
        /// Gets or sets the download command.
        /// </summary>
        /// <value>The download command.</value>
        public ICommand DownloadCommand { get; set; }

        /// <summary>
        /// Gets or sets the cancel download command.
        /// </summary>
        /// <value>The cancel download command.</value>
        public ICommand CancelDownloadCommand { get; set; }

        /// <summary>
        /// Gets or sets the install command.
        /// </summary>
        /// <value>The install command.</value>
        public ICommand InstallCommand { get; set; }

        /// <summary>
        /// Gets or sets the update action.
        /// </summary>
        /// <value>The update action.</value>
        public Action<string> UpdateAction { get; set; }

        /// <summary>
        /// Gets the dispatcher.
        /// </summary>
        /// <value>The dispatcher.</value>
        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Gets or sets the updates messages list.
        /// </summary>
        /// <value>The updates messages list.</value>
        public ObservableCollection<CheckUpdatesWindowModel> UpdatesMessagesList
        {
            get => _updatesMessagesList;
            set
            {
                _updatesMessagesList = value;
                RaisePropertyChanged(() => UpdatesMessagesList);
            }
        }

        /// <summary>
        /// Gets or sets the _download in progress.
        /// </summary>
        /// <value>The _download in progress.</value>
        private int DownloadInProgress
        {
            get => _downloadInProgress;
            set
            {
                // Only CloseButtonEnabled depends on this counter, so that is the change raised;
                // each started download adds one and each finished or cancelled one removes one.
                _downloadInProgress = value;
                RaisePropertyChanged(() => CloseButtonEnabled);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [close button enabled].
        /// </summary>
        /// <value><c>true</c> if [close button enabled]; otherwise, <c>false</c>.</value>
        public bool CloseButtonEnabled
        {
            // The close button stays disabled while any download is running, whatever the stored
            // flag says, so the window cannot close under a background download.
            get => _closeButtonEnabled && _downloadInProgress == 0;
            set
            {
                _closeButtonEnabled = value;
                RaisePropertyChanged(() => CloseButtonEnabled);
            }
        }

        /// <summary>
        /// Initializes the data.
        /// </summary>
        private void InitData()
        {
            // The application row starts from the running assembly's version, so a check compares
            // against what is actually installed.
            var manager = new CheckUpdatesWindowModel("Truck Manager Application",
                "..\\images\\24_Save.png",
                ApplicationToUpdate.TruckManager, Assembly.GetExecutingAssembly().GetName().Version);

            var plugin = new CheckUpdatesWindowModel("Truck Manager Plugins",
                "..\\images\\24_Paperclip.png", ApplicationToUpdate.Plugin, new Version("1.0.0.0"));

            UpdatesMessagesList.Add(manager);
            UpdatesMessagesList.Add(plugin);
        }

        /// <summary>
        /// Initializes the command.
        /// </summary>
        private void InitCommand()
        {
            CloseCommand = new RelayCommand(() =>
            {
                if (CloseAction != null)
                {
                    CloseAction();
                }
            });

            UpdateFromFileCommand = new RelayCommand(() =>
            {
                var cDlg = new System.Windows.Forms.OpenFileDialog
                {
                    Title = "Open File",
                    InitialDirectory = _desktopDir,
                    Filter = "Truck Manager Updates|*.zip",
                    FileName = string.Empty,
                    FilterIndex = 1,
                    RestoreDirectory = true,
                    DefaultExt = ".zip"
                };
                if (cDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                var sourcefilePath = cDlg.FileName;
                // SafeFileName carries only the name and extension, so the copy lands directly in
                // the plugin folder whatever the source directory was.
                var safeFileName = cDlg.SafeFileName;
                if (safeFileName == null)
                {
                    return;
                }

                var path = Path.Combine(FileUnity.PluginPath, safeFileName);
                // An existing archive of the same name in the plugin folder is overwritten.
                File.Copy(sourcefilePath, path, true);
                // Every archive in the plugin folder is unpacked, not only the copied one.
                var updated = Extension.RecursiveUnZipFile(FileUnity.PluginPath, out var message);
                // The window closes before the result box is shown, on success and on failure
                // alike; CloseAction must be set by then or this call throws.
                CloseAction();
                if (updated)
                {
                    MessageBoxManager.ShowInfo("Update has been successful.", MessageBoxButton.OK);
                }
                if (!updated)
                {
                    MessageBoxManager.ShowError(
                        $"Update from \"{cDlg.SafeFileName}\" file failed.\n{message}",
                        MessageBoxButton.OK);
                }
            });

            // Check for updates
            CheckForUpdatesCommand = new RelayCommand<CheckUpdatesWindowModel>(selectedItem =>
            {
                // The check button is hidden during the check and shown again only when nothing
                // newer is found; when an update exists the download button takes its place.
                selectedItem.CheckForUpdatesButtonVisibility = Visibility.Collapsed;
                // The check runs on the UI thread, so the window stays unresponsive until the
                // helper returns.
                var version = selectedItem.ApplicationToUpdate == ApplicationToUpdate.Plugin
                    ? _updateHelper.CheckPluginUpdate(selectedItem.CurrentVersion)
                    : _updateHelper.CheckApplicationUpdate(selectedItem.CurrentVersion);

                if (version != null)
                {
                    selectedItem.NextVersion = version;
                    selectedItem.Message = $"A new version is available ({version})";
                    selectedItem.DownloadButtonVisibility = Visibility.Visible; // Installation is possible
                }
                else
                {
                    selectedItem.Message = "No newer version available";
                    selectedItem.CheckForUpdatesButtonVisibility = Visibility.Visible;
                }
            });

            // Download
            DownloadCommand = new RelayCommand<CheckUpdatesWindowModel>(selectedItem =>
            {
                selectedItem.DownloadButtonVisibility = Visibility.Collapsed;
                selectedItem.CancelButtonVisibility = Visibility.Visible;
                selectedItem.MessageVisibility = Visibility.Collapsed;
                selectedItem.ProgressBarVisibility = Visibility.Visible;
                // Incremented on the UI thread before the task starts, so the close button is
                // disabled at once.
                DownloadInProgress++;
                if (selectedItem.ApplicationToUpdate == ApplicationToUpdate.Plugin)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The flag is reset inside the task and passed by ref, so the helper reads
                        // later writes from the cancel command while it runs. A cancel clicked
                        // before the task starts is lost by this reset.
                        _pluginDownloadCancelled = false;
                        _updateHelper.InstallLatestPluginPackage(
                            (downloadDone, progress) =>
                            {
                                DownloadProgress(selectedItem, downloadDone, progress);
                            }, ref _pluginDownloadCancelled);
                    });
                }
                else
                {
                    Task.Factory.StartNew(() =>
                    {
                        _applicationDownloadCancelled = false;
                        _updateHelper.InstallLatestApplicationPackage(
                            (downloadDone, progress) =>
                            {
                                DownloadProgress(selectedItem, downloadDone, progress);
                            }, ref _applicationDownloadCancelled);
                    });
                }
            });

            // Cancel
            CancelDownloadCommand = new RelayCommand<CheckUpdatesWindowModel>(selectedItem =>
            {
                // Both flags are written on each cancel: cancelling one item clears the other
                // item's flag, so a cancel pending on the other download is dropped.
                _pluginDownloadCancelled = selectedItem.ApplicationToUpdate == ApplicationToUpdate.Plugin;
                _applicationDownloadCancelled =
                    selectedItem.ApplicationToUpdate == ApplicationToUpdate.TruckManager;
            });

            // Install
            InstallCommand = new RelayCommand<CheckUpdatesWindowModel>(selectedItem =>
            {
                // Plugins install in place by unpacking the downloaded archives into the plugin
                // folder; on failure the install button returns so the user can retry.
                if (selectedItem.ApplicationToUpdate == ApplicationToUpdate.Plugin)
                {
                    selectedItem.InstallButtonVisibility = Visibility.Collapsed;
                    var updated = Extension.RecursiveUnZipFile(FileUnity.PluginPath, out var message);
                    if (updated)
                    {
                        selectedItem.Message = "Update successful";
                        selectedItem.CurrentVersion = selectedItem.NextVersion;
                        selectedItem.NextVersion = null;
                    }
                    else
                    {
                        selectedItem.Message =$"Update failed\n{message}";
                        selectedItem.InstallButtonVisibility = Visibility.Visible;
                    }
                }

                // From here on only the application path runs; plugins have already returned or
                // finished above.
                if (selectedItem.ApplicationToUpdate != ApplicationToUpdate.TruckManager)
                {
                    return;
                }

                // Declining the prompt brings back the install button and leaves the application
                // running.
                if (!MessageBoxManager.ShowWarning(
                    "Truck Manager will be closed to be updated. Do you want to continue?",
                    MessageBoxButton.YesNo))
                {
                    selectedItem.InstallButtonVisibility = Visibility.Visible;
                    return;
                }

                // The empty string is passed as the argument; what the update action does with it
                // is up to whoever sets it.
                UpdateAction?.Invoke(string.Empty);
            });
        }

        /// <summary>
        /// Downloads the progress.
        /// </summary>
        /// <param name="selectedItem">The selected item.</param>
        /// <param name="downloadStatus">The download status.</param>
        /// <param name="progress">The progress.</param>
        private void DownloadProgress(CheckUpdatesWindowModel selectedItem, DownloadStatus downloadStatus,
            int progress)
        {
            //download Status Message
            selectedItem.DownloadProgress = progress;
            // Reached from the download task's callback, not the UI thread; the counter is
            // decreased once for each terminal status, which keeps the close-button count
            // balanced.
            if (downloadStatus.Done || downloadStatus.Cancelled)
            {
                //Update view uniquement si la task est arrete
                selectedItem.CancelButtonVisibility = Visibility.Collapsed;
                selectedItem.MessageVisibility = Visibility.Visible;
                selectedItem.ProgressBarVisibility = Visibility.Collapsed;
                DownloadInProgress--;
            }

            if (downloadStatus.Done)
            {
                // Installation is possible
                selectedItem.InstallButtonVisibility = Visibility.Visible;
                selectedItem.Message = "Download successful";
            }
            if (downloadStatus.Cancelled)
            {
                selectedItem.DownloadButtonVisibility = Visibility.Visible;
                selectedItem.InstallButtonVisibility = Visibility.Collapsed;
                selectedItem.Message = "Download cancelled";
                // Progress is reset only on cancel; after a completed download it keeps its final
                // value.
                selectedItem.DownloadProgress = 0;
            }
        }

        #endregion
    }
}
