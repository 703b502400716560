/*
 * Serves the calls another process makes over IPC to this running instance: saving the open
 * configuration, asking whether it is saved, prompting the user and shutting down. Calls arrive on
 * remoting threads, so each method that touches windows or dialogs marshals onto the UI thread
 * through DispatcherHelper.UIDispatcher. Invoke blocks the caller until the UI work ends, so a
 * result set inside the lambda is ready when it is returned. Save state lives in shared singletons
 * such as MainActions.Instance and WizardDataCache.Instance.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using TORBETOR.Controls;
using GalaSoft.MvvmLight.Threading;
using Truck.Controls.Configuration;
using Truck.Model.Configuration;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using static Truck.Unity.Win32Native;
using MessageBox = TORBETOR.Controls.MessageBox;

namespace Truck.Main
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets remote callers reach this one object through a proxy
    /// instead of receiving a copy.
    /// </summary>
    public class Communicate : MarshalByRefObject, ICommunicate
    {
        /// <summary>
        /// Win32 SetWindowPos z-order values: -1 places the window above all non-topmost windows,
        /// and -2 takes it out of that group.
        /// </summary>
        private const int HWND_TOPMOST = -1;
        private const int HWND_NOTOPMOST = -2;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;

        public bool SaveFile()
        {
            bool isSave = true;
            DispatcherHelper.UIDispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
              {
                  // A file path is asked for only when no data was loaded and there is no known
                  // load path; otherwise the configuration is saved to the known path. With loaded
                  // data but an empty path, nothing is saved and true is returned.
                  if (!WizardDataCache.Instance.GetWizardData().isLoadData && string.IsNullOrEmpty(Truck.Unity.Configuration.Lib.ConfigHistoryUnity.LoadDataPath))
                  {
                      string defPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                      var saveDialog = new System.Windows.Forms.SaveFileDialog
                      {
                          InitialDirectory = defPath,
                          Filter = "Truck Manager Config Files|*.tm", //保存文件的类型
                          FileName = WizardDataCache.Instance.DefaultConfigName + ".tm"
                      };
                      if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                      {
                          if (string.IsNullOrEmpty(saveDialog.FileName)) return;
                          isSave = true;
                          ConfigurationActions.SaveConfigFileAction.Invoke(saveDialog.FileName);
                      }
                      else
                      {
                          // Only a cancelled dialog makes the method return false.
                          isSave = false;
                      }
                  }
                  else
                  {
                      if (!string.IsNullOrEmpty(Truck.Unity.Configuration.Lib.ConfigHistoryUnity.LoadDataPath))
                          ConfigurationActions.SaveConfigFileAction.Invoke(Truck.Unity.Configuration.Lib.ConfigHistoryUnity.LoadDataPath);
                  }
              }));

            return isSave;
        }

        public void ShutDown()
        {
            // Application.Shutdown must run on the UI thread, not on the remoting thread.
            DispatcherHelper.UIDispatcher.BeginInvoke(new Action(() => StartUpHelper.Dispose(true)));
        }

        // Served for the whole session: without this the remoting lease ends the object after
        // five minutes and later calls from a second instance fail.
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public bool CheckIsSaved()
        {
            try
            {
                var selectDatas = DataCache.Instance.GetSelectsCacheData();
                // An empty selection counts as saved; otherwise it counts as saved when no change
                // needs saving. A failure is logged and also treated as saved. The outcome is
                // stored in MainActions.Instance.IsSavedConfigFile and returned.
                if (selectDatas.Count <= 0)
                {
                    MainActions.Instance.IsSavedConfigFile = true;
                }
                else
                    MainActions.Instance.IsSavedConfigFile = !SaveConfigUnity.Instance.CheckIfNeedToSave(selectDatas);
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "CheckIsSavedAction error", e);
                MainActions.Instance.IsSavedConfigFile = true;
            }
            return MainActions.Instance.IsSavedConfigFile;
        }

        public string GetDefaultConfigName()
        {
            return WizardDataCache.Instance.DefaultConfigName + ".tm";
        }

        public MessageBoxResult PopWindow()
        {
            MessageBoxResult result = MessageBoxResult.None;
            DispatcherHelper.UIDispatcher.Invoke(
                (() =>
                {
                    // Pins the main window on top so the prompt is not hidden behind other
                    // windows.
                    UpdateWindow(true);
                    if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                    {
                        Application.Current.MainWindow.WindowState = WindowState.Maximized;
                    }
                    result = MessageBox.Show($@"Would you like to save the modification in “{WizardDataCache.Instance.DefaultConfigName}.tm” before closing?", "Save old session", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    // Topmost is dropped only on Cancel or None; after Yes or No the window stays
                    // pinned.
                    if (result == MessageBoxResult.Cancel || result == MessageBoxResult.None)
                    {
                        UpdateWindow(false);
                    }
                }));
            return result;
        }

        /// <summary>
        /// NOMOVE and NOSIZE make SetWindowPos ignore the zero position and size, so only the
        /// z-order changes.
        /// </summary>
        private void UpdateWindow(bool topMost)
        {
            SetWindowPos(new WindowInteropHelper(Application.Current.MainWindow).Handle,
                topMost ? HWND_TOPMOST : HWND_NOTOPMOST, 0, 0, 0, 0,
                SWP_NOMOVE | SWP_NOSIZE);
        }
    }
}
