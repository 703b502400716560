/*
 * View model of the main window: it hosts the configuration panel, handles closing with an
 * optional save, and opens the license, about and update dialogs. Unity supplies the panel and the
 * container, and the container is later used to resolve the update window and helper. The closing
 * command doubles as the save prompt before an update is installed. Dispose tears down the hook,
 * the panel and the whole application.
 */
using TORBETOR.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Lib.Base;
using Unity;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Truck.Controls.Common;
using Truck.Controls.Configuration;
using Truck.Controls.Configuration.Interfaces;
using Truck.Main.Interfaces;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Lib;
using Truck.Unity.Configuration.Lib.Updates.Interfaces;
using MouseHook = Truck.Controls.Configuration.MouseHook;
using MessageBox = TORBETOR.Controls.MessageBox;
using System.Windows.Forms;

namespace Truck.Main
{
    public class MainWindowViewModel : ViewModelBase, IDisposable, IMainWindowViewModel
    {
        private readonly IUnityContainer _container;
        private FrameworkElement _contentControl;
        private Visibility _isVisibility;
        private readonly IMainPanel _mainPanel;

        public MainWindowViewModel(IMainPanel mainPanel, IUnityContainer container)
        {
            _container = container;
            _mainPanel = mainPanel;
            // Stays hidden until ShowMainElementAction, registered below on the shared
            // MainActions, is called with true.
            IsVisibility = Visibility.Collapsed;
            InitCommand();
            InitView();
            MainActions.Instance.ShowMainElementAction = b =>
            {
                IsVisibility = b ? Visibility.Visible : Visibility.Collapsed;
            };
        }

        public ICommand ClosedCommand { get; set; }
        public ICommand ClosingCommand { get; set; }
        public ICommand LicenseWindowCommand { get; set; }
        public ICommand AboutWindowCommand { get; set; }
        public ICommand CheckUpdatesWindowCommand { get; set; }
        public Visibility IsVisibility
        {
            get { return _isVisibility; }
            set { _isVisibility = value; RaisePropertyChanged(() => IsVisibility); }
        }
        public string VersionNum
        {
            get
            {
               Version ver= Assembly.GetExecutingAssembly().GetName().Version;
                return string.Format("{0:00}.{1:00}.{2:00}",ver.Major,ver.Minor,ver.Build);
            }
        }

        public FrameworkElement ContentControl
        {
            get { return _contentControl; }
            set
            {
                _contentControl = value;
                RaisePropertyChanged(() => ContentControl);
            }
        }

        /// <summary>
        /// Stops the mouse hook and disposes the panel before StartUpHelper.Dispose(true) kills the
        /// plugin processes and shuts the application down.
        /// </summary>
        public void Dispose()
        {
            MouseHook.Instance.Stop();
            _mainPanel.Dispose();
            StartUpHelper.Dispose(true);
        }

        private void InitCommand()
        {
            ClosingCommand = new RelayCommand<CancelEventArgs>(args =>
            {
                //1.检查是否有配置修改
                var selectDatas = DataCache.Instance.CloneSelectDatas(true);
                // The close is questioned only when there is a selection that needs saving;
                // otherwise it goes ahead. Answering No also lets it go ahead without saving.
                if (selectDatas.Count > 0 && SaveConfigUnity.Instance.CheckIfNeedToSave(selectDatas))
                {
                    //---弹出框是否保存缓存配置
                    var result = MessageBox.Show("Would you like to save your configuration before exit?", "Warning",
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.None || result == MessageBoxResult.Cancel)
                    {
                        args.Cancel = true;
                        return;
                    }
                    if (result == MessageBoxResult.Yes)
                    {
                        //---保存文件
                        string defPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                        var saveDialog = new SaveFileDialog
                        {
                            InitialDirectory = defPath,
                            Filter = "Truck Manager Config Files|*.tm", //保存文件的类型
                            FileName = WizardDataCache.Instance.DefaultConfigName.IsNullOrEmpty() ? "Configuration Name" : WizardDataCache.Instance.DefaultConfigName + ".tm",
                            Title = "TruckManager save configuration"
                        };

                        if (saveDialog.ShowDialog() == DialogResult.OK)
                        {
                            // An empty name returns without cancelling, so the window still
                            // closes.
                            if (string.IsNullOrEmpty(saveDialog.FileName))
                                return;

                            try
                            {
                                // The cache is saved first and then packed into the chosen file,
                                // and the file is then recorded in the config history. Any failure
                                // here cancels the close, so exiting does not drop the changes.
                                SaveConfigUnity.Instance.SaveConfig(selectDatas);
                                SaveConfigUnity.Instance.Zip(saveDialog.FileName);
                                //把配置文件保存到历史记录里
                                ConfigHistoryUnity.UpdateOneConfigHistory(new ConfigFileInfo
                                { ConfigName = Path.GetFileName(saveDialog.FileName), ConfigPath = saveDialog.FileName });
                            }
                            catch (Exception e)
                            {
                                args.Cancel = true;
                                Logger.Error("TruckManager.log", "Closing failed , exception:", e);
                            }
                        }
                        else
                        {
                            // Cancelling the file dialog also cancels the close.
                            args.Cancel = true;
                        }
                    }
                }
            });

            // Runs Dispose once the window has closed.
            ClosedCommand = new RelayCommand(Dispose);

            LicenseWindowCommand =
                new RelayCommand(() => { MainActions.Instance.ShowLicensewindowAction.Invoke(false); });

            AboutWindowCommand = new RelayCommand(() =>
            {
                AboutWindow about = new AboutWindow();
                about.ShowDialog();
            });

            CheckUpdatesWindowCommand = new RelayCommand(() =>
            {
                var checkUpdatesWindow = _container.Resolve<CheckUpdatesWindow>();
                ((ICheckUpdatesWindowViewModel)checkUpdatesWindow.DataContext).UpdateAction = UpdateApplicationAction;
                checkUpdatesWindow.ShowDialog();
            });

        }
        private void UpdateApplicationAction(string installerPath)
        {
            // Runs the closing logic on fresh event args to reuse its save prompt. If the user
            // cancels there, the update is abandoned and the application keeps running.
            var e = new CancelEventArgs();
            ClosingCommand.Execute(e);
            //---用户是否关闭主程序
            if (e.Cancel)
            {
                return;
            }
            // The installer that Check for updates downloaded runs as TruckManager closes.
            _container.Resolve<IUpdateHelper>().RunApplicationPackage();
            // Shuts the application down after the installer has been started.
            Dispose();
        }

        private void InitView()
        {
            // The panel's element is the single content the window shows.
            ContentControl = _mainPanel.GetFrameworkElement();
        }

        /// <summary>
        /// Exposes the base class's design-mode flag through the interface.
        /// </summary>
        bool IMainWindowViewModel.IsInDesignMode => IsInDesignMode;
    }
}
