using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Truck.Controls.Common;
using Truck.Controls.Configuration;
using Truck.Model.Configuration.Wizard;
using Truck.Unity;
using Truck.Unity.Configuration.Data;

namespace Truck.Main.Wizard
{
    /// <summary>
    /// 导入旧数据确认界面ViewModel
    /// </summary>
    public class WizardQuestionViewModel : ViewModelBase, IDisposable
    {
        #region Fields

        public bool canOpenWelcome { get; set; }

        public string ConfigFileName { get; set; }
        
        /// Close the action of the current interface
        private Action _closedAction;
        /// <summary>
        /// These default to true, so closing the dialog without answering tells the welcome window
        /// to exit the application.
        /// </summary>
        public bool _canClearMainDevice = true;
        private bool _canCloseMainWindow = true;

        #endregion

        #region Property

        /// <summary>
        /// Close the current interface of the relevant operation Command
        /// </summary>
        public ICommand ClosedCommand { get; set; }

        /// <summary>
        /// Can load the configuration from the previous file
        /// </summary>
        public ICommand YesCommand { get; set; }

        /// <summary>
        /// Cancel to load the action of the configuration from the previous file Command
        /// </summary>
        public ICommand NoCommand { get; set; }


        #endregion

        #region Constructive function

        /// <summary>
        /// Constructive function
        /// </summary>
        public WizardQuestionViewModel(Action closedAction, string configFileName)
        {
            ConfigFileName = configFileName;
            _closedAction = closedAction;
            InitCommand();
        }

        #endregion

        #region Released resource

        /// <summary>
        /// Released resource
        /// </summary>
        public void Dispose()
        {
            try
            {
                _closedAction = null;
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "Dispose error", ex);
            }
        }

        #endregion

        #region private function

        /// <summary>
        /// Initialized the command
        /// </summary>
        private void InitCommand()
        {
            YesCommand = new RelayCommand<string>(obj =>
            {
                try
                {
                    // Once either answer is given, closing the dialog neither reopens the welcome
                    // window nor exits the application.
                    canOpenWelcome = false;
                    _canCloseMainWindow = false;
                    //Load the configuration from the previous file
                    var sh = new StartHelper();
                    // The flag tells QuestionImport whether to take the earlier configuration;
                    // either way, a null result means the file could not be loaded.
                    var wd = sh.QuestionImport(true, ConfigFileName);
                    if (wd != null)
                    {
                        sh.WizardData = wd;
                        // The dialog closes only when FinishData calls back after applying the
                        // imported data.
                        sh.FinishData(() =>
                        {
                            //Close the current interface
                            _closedAction();
                        });
                        //Cancel Modify device operation
                        DataModifyCache.Instance.ClearModifyDeviceList();
                    }
                    else
                    {
                        // The dialog is closed before the warning so the message box is not hidden
                        // behind it.
                        _closedAction();
                        MessageBoxManager.ShowWarning("This configuration can't be loaded.", MessageBoxButton.OK);
                        // The welcome window reads this flag after the dialog returns to decide
                        // whether to stay open.
                        MainActions.Instance.IsCanLoadedFile = false; //Don't display next interface
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "HyperlinkCommand error", ex);
                }
            });

            NoCommand = new RelayCommand<string>(obj =>
            {
                try
                {
                    canOpenWelcome = false;
                    _canCloseMainWindow = false;
                    //Cancel to load the configuration from the previous file
                    var sh = new StartHelper();
                    var wd = sh.QuestionImport(false, ConfigFileName);
                    if (wd != null)
                    {
                        sh.WizardData = wd;
                        sh.FinishData(() =>
                        {
                            //Close the current interface
                            _closedAction();
                        });
                        //Cancel Modify device operation
                        DataModifyCache.Instance.ClearModifyDeviceList();
                    }
                    else
                    {
                        _closedAction();
                        MessageBoxManager.ShowWarning("This configuration can't be loaded.", MessageBoxButton.OK);
                        //Don't display next interface
                        MainActions.Instance.IsCanLoadedFile = false;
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
                    // This runs on the window's Closed event, so the window is not closed again
                    // here: Close during closing throws and would skip the lines below.
                    if (MainActions.Instance.WelcomeWindow != null)
                    {
                        //Get the view model from the main interface
                        var viewModel = MainActions.Instance.WelcomeWindow.DataContext as WizardWelcomeViewModel;
                        if (viewModel != null)
                        {
                            // _canCloseMainWindow is false after either answer, so only a close
                            // without answering makes the welcome window exit the application.
                            viewModel.IsExit = _canCloseMainWindow;
                        }
                    }
                    else
                    {
                        // This branch runs only when no welcome window is open; canOpenWelcome is
                        // set for a .tm file given at start (StartUpHelper).
                        if (canOpenWelcome)
                            MainActions.Instance.ShowWizardWelcomeAction();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TruckManager.log", "ClosedCommand error", ex);
                }
            });
        }

        #endregion
    }
}
