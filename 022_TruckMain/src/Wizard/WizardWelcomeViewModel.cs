/*
 * Drives the welcome screen, whose commands start a new configuration, import an old or recent
 * configuration file through the question dialog, do a quick start, open the help file or show the
 * license window. IsExit decides what closing means: ClosedCommand disposes and, while IsExit is
 * true, calls DisposeAction(true). It starts true, and each path that leaves for another screen
 * clears it first. The two import paths restore it when MainActions.Instance.IsCanLoadedFile is
 * false. WizardQuestionViewModel's ClosedCommand also writes IsExit through the WelcomeWindow's
 * DataContext while that window is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Truck.Controls.Configuration;
using Truck.Model.Configuration;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Lib;
using Action = System.Action;

namespace Truck.Main.Wizard
{
    /// <summary>
    /// Display the welcome interface viewmodel
    /// </summary>
    public class WizardWelcomeViewModel : ViewModelBase, IDisposable
    {
        #region Property and Fields

        /// <summary>
        /// Close the action of the current interface
        /// </summary>
        private Action _closedAction;
        /// <summary>
        /// Configuration historical file list
        /// </summary>
        private SyncListTruck<ConfigFileInfo> _configHistoryList = new SyncListTruck<ConfigFileInfo>();

        /// <summary>
        /// Determine whether the window closed automatically, plus the judgment that the application exited
        /// By default, click OK or Cancel when closed automatically, exit the application
        /// </summary>
        public bool IsExit { get; set; }

        /// <summary>
        /// Configuration history files list
        /// </summary>
        public SyncListTruck<ConfigFileInfo> ConfigHistoryList
        {
            get => _configHistoryList;

            set
            {
                _configHistoryList = value;
                RaisePropertyChanged("ConfigHistoryList");
            }
        }

        /// <summary>
        /// Control close Command
        /// </summary>
        public ICommand ClosedCommand { get; set; }

        /// <summary>
        /// Hyperlink Command
        /// </summary>
        public ICommand HyperlinkCommand { get; set; }



        /// <summary>
        /// Load the configuration file to history Command
        /// </summary>
        public ICommand ConfigHistoryLoadCommand { get; set; }

        /// <summary>
        /// Jump to the registration page Command
        /// </summary>
        public ICommand LicenseWindowCommand { get; set; }

        /// <summary>
        /// Enter license
        /// </summary>
        public Visibility IsUnlimitedLicense
        {
            // Nothing is stored, since KeyType is read on each get, so the view sees a license
            // change only when IsUnlimitedLicense is raised again, as LicenseWindowCommand does;
            // only Unlimited gives Visible, and every other key type hides it.
            get
            {
                //visible:Unlimited hidden:Unregist or valid
                if (XSecureUnity.instance.KeyType != KeyTypeEnum.Unlimited)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// The view's Dispatcher, used to put the missing-file message on the UI thread.
        /// </summary>
        private Dispatcher Dispatcher { get; }

        #endregion Property and Fields

        #region -- Constructive function --

        /// <summary>
        /// Constructive function
        /// </summary>
        public WizardWelcomeViewModel(Action closedAction, Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            _closedAction = closedAction;
            // The history list is read once here, when this view model is built.
            ConfigHistoryList = ConfigHistoryUnity.GetConfigHistoryList();
            InitCommand();
            // Set last, so closing the welcome window without choosing anything exits the
            // application through ClosedCommand.
            IsExit = true;
        }

        #endregion -- Constructive function --

        #region -- Released resource --

        /// <summary>
        /// Released resource
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Once this is null, WizardQuestionViewModel's ClosedCommand takes its other
                // branch, which can reopen the welcome window when canOpenWelcome is set.
                MainActions.Instance.WelcomeWindow = null;
                _closedAction = null;
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "Dispose error", ex);
            }
        }

        #endregion -- Released resource --

        #region -- Private function --

        /// <summary>
        /// Initialized the command
        /// </summary>
        private void InitCommand()
        {
            HyperlinkCommand = new RelayCommand<string>(obj =>
            {
                try
                {
                    // The string parameter selects the action; a null parameter throws here and is
                    // only logged by the catch.
                    if (obj.Equals("newConfig"))
                    {
                        // Cleared before closing so ClosedCommand skips DisposeAction(true) and
                        // the wizard window can open instead.
                        IsExit = false;
                        _closedAction();
                        //Open Configuration Wizard Interface
                        ConfigurationActions.ShowWizardwindowAction(false);
                    }

                    //Import the configuration from the old configuration file
                    else if (obj.Equals("oldConfig"))
                    {
                        var startHelper = new StartHelper();
                        // A null or empty name leaves everything unchanged, so the welcome window
                        // stays open with IsExit as it was.
                        var fileName = startHelper.GetImportFileName();
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            // Cleared before the question dialog is shown; WizardQuestionViewModel
                            // sets IsCanLoadedFile to false when the chosen file yields no wizard
                            // data.
                            IsExit = false;
                            ConfigurationActions.ShowWizardQuestionAction(fileName);
                            // For a file that could not be loaded, IsExit goes back to true and
                            // the welcome window stays open, so closing it later still exits the
                            // application.
                            if (MainActions.Instance.IsCanLoadedFile)
                                _closedAction();
                            else
                                IsExit = true;
                        }
                    }

                    //Quickly enter the system
                    else if (obj.Equals("Quick"))
                    {
                        IsExit = false;
                        var helper = new StartHelper();
                        // The welcome window is closed only through the callback given to
                        // InitData, not directly here.
                        helper.InitData(() => { _closedAction(); }, InintRightPanelType.QuickStart);
                    }

                    //Open user directory Help
                    else
                    {
                        // Any other parameter opens the user help file from the Help folder under
                        // the current working directory.
                        Process.Start(Path.Combine(Environment.CurrentDirectory + @"\Help",
                            ConfigDataCache.UserHelp));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "HyperlinkCommand error", ex);
                }
            });

            LicenseWindowCommand = new RelayCommand(() =>
            {
                MainActions.Instance.ShowLicensewindowAction(false);

                // Raised after the license window call so the view re-reads IsUnlimitedLicense
                // against the possibly changed KeyType.
                RaisePropertyChanged("IsUnlimitedLicense");
            });


            ConfigHistoryLoadCommand = new RelayCommand<string>(obj =>
            {
                try
                {
                    // Null or empty paths are ignored and nothing changes.
                    if (!string.IsNullOrEmpty(obj))
                    {
                        if (File.Exists(obj))
                        {
                            IsExit = false;
                            // Same flow as the oldConfig branch, with IsExit cleared first and
                            // restored when the file could not be loaded.
                            ConfigurationActions.ShowWizardQuestionAction(obj);
                            if (MainActions.Instance.IsCanLoadedFile)
                                _closedAction();
                            else
                                IsExit = true;
                        }
                        else
                        {
                            // A missing file only shows an error through the view's Dispatcher;
                            // IsExit and the window are left as they were.
                            Extension.CheckBeginInvokeOnUI(Dispatcher, () =>
                            {
                                TORBETOR.Controls.MessageBox.Show(
                                    string.Format("Can't find the config file: {0}", obj),
                                    "Error",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "ConfigHistoryLoadCommand error", ex);
                }
            });

            ClosedCommand = new RelayCommand(() =>
            {
                try
                {
                    // Dispose runs first and clears WelcomeWindow and the close action; IsExit is
                    // read afterwards, and Dispose does not change it.
                    Dispose();
                    if (IsExit)
                        MainActions.Instance.DisposeAction(true);
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "ClosedCommand error", ex);
                }
            });
        }

        #endregion -- Private function --
    }
}
