/*
 * Starts and stops the application. Init kills leftover plugin processes, fills the Unity
 * container, initialises the plugin controller and caches, starts the IPC server and wires the
 * shared callbacks on MainActions, ConfigurationActions and ExceptionMessageUnity. An exception at
 * any step is logged and the later steps are skipped. The callbacks open the main, wizard,
 * welcome, question and license windows and report plugin errors. Dispose(bool) releases the
 * single-instance mutex and the data cache and, when asked, kills plugin processes and shuts the
 * application down.
 */
using Unity;
using Unity.Lifetime;
using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;
using Truck.Controls.Common;
using Truck.Controls.Configuration;
using Truck.Controls.Configuration.Interfaces;
using Truck.Controls.Configuration.Messages;
using Truck.Controls.Configuration.Window;
using Truck.Host;
using Truck.Main.Interfaces;
using Truck.Model.Configuration;
using Truck.Main.Wizard;
using Truck.Model.Configuration.Wizard;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Lib;
using Truck.Unity.Configuration.Lib.Updates.Business;
using Truck.Unity.Configuration.Lib.Updates.Interfaces;

namespace Truck.Main
{
    public static class StartUpHelper
    {
        /// <summary>
        /// One container for the whole process; the main window and its view models are resolved
        /// from it.
        /// </summary>
        private static readonly IUnityContainer Container = new UnityContainer();

        public static void Init(string tmFile)
        {
            try
            {
                DisposePluginProcess();
                InitContainer();
                PluginController.Instance.Init();
                FormatDataCache.Instance.Init();
                SoftwareCache.Instance.Init();
                IPCUnity.Run();

                InitActions(tmFile);
            }
            catch (Exception exception)
            {
                Logger.Error("TruckManager.log", "Init global data error", exception);
            }
        }

        private static void InitContainer()
        {
            // Registers the dispatcher of the thread that calls Init.
            Container.RegisterInstance(Dispatcher.CurrentDispatcher);
            Container.RegisterType<IMainWindowViewModel, MainWindowViewModel>();
            Container.RegisterType<IMainPanel, ConfigurationView>();
            Container.RegisterType<ICheckUpdatesWindowViewModel, CheckUpdatesWindowViewModel>();
            Container.RegisterType<IConfigurationMainViewModel, ConfigurationMainViewModel>();
            Container.RegisterType<IUpdateHelper, UpdateHelper>();
            // Only the messages service is shared; the other mappings give a new object on each
            // Resolve.
            Container.RegisterType<IMessagesService, MessagesService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IMessagesViewModel, MessagesViewModel>();
        }

        private static void InitActions(string tmFile)
        {
            MainActions.Instance.DisposeAction = Dispose;
            // Opens the main window and makes it the application's MainWindow, which other dialogs
            // use as their owner, then runs the optional callback. It then shows the welcome
            // wizard when no .tm file was given, or the question dialog for that file. tmFile is
            // the value captured here from Init.
            MainActions.Instance.ShowMainwindowAction = (action) =>
            {
                var wnd = Container.Resolve<MainWindow>();
                System.Windows.Application.Current.MainWindow = wnd;
                wnd.Show();
                if (action != null)
                {
                    action();
                }

                if (string.IsNullOrEmpty(tmFile))
                {
                    MainActions.Instance.ShowWizardWelcomeAction();
                }
                else
                {
                    var wqv = new WizardQuestionView(tmFile) { Owner = System.Windows.Application.Current.MainWindow };
                    var wqVm = wqv.DataContext as WizardQuestionViewModel;
                    // Set only on this startup path, not by ShowWizardQuestionAction below.
                    if (wqVm != null) wqVm.canOpenWelcome = true;
                    wqv.ShowDialog();
                }
            };
            ConfigurationActions.ShowWizardwindowAction = isMainframe =>
            {
                var w = new WizardMainView { Owner = System.Windows.Application.Current.MainWindow };
                var wvm = w.DataContext as WizardViewModel;
                if (wvm != null) wvm.IsFromMainFrame = isMainframe;
                // Kept on MainActions so other code can reach the open wizard; MainActions.Dispose
                // clears it.
                MainActions.Instance.WizardWindow = w;
                w.ShowDialog();
            };
            MainActions.Instance.ShowWizardWelcomeAction = () =>
            {
                var w = new WizardWelcomeView { Owner = System.Windows.Application.Current.MainWindow };

                MainActions.Instance.WelcomeWindow = w;
                w.ShowDialog();
            };
            ConfigurationActions.ShowWizardQuestionAction = (fileName) =>
            {
                var wqv = new WizardQuestionView(fileName) { Owner = System.Windows.Application.Current.MainWindow };
                wqv.ShowDialog();
            };
            ConfigurationActions.ShowWizardEditwindowAction = () =>
            {
                var w = new WizardEditMainView { Owner = System.Windows.Application.Current.MainWindow };
                MainActions.Instance.WizardEditWindow = w;
                w.ShowDialog();
            };
            ConfigurationActions.LoadWizardDataAction = wizardData =>
            {
                // Applies the wizard data through StartHelper, then clears the list of modified
                // devices.
                var startHelper = new StartHelper { WizardData = wizardData };
                startHelper.FinishData(null);
                DataModifyCache.Instance.ClearModifyDeviceList();
            };
            MainActions.Instance.ShowLicensewindowAction = b =>
            {
                // Passing false just launches XSecureUnity. Passing true checks the license first:
                // only a valid license leads to the main window, while an invalid one launches
                // XSecureUnity and shuts the application down.
                if (b == false)
                {
                    XSecureUnity.instance.LaunchXSecure();
                }
                else
                {
                    if (!XSecureUnity.instance.CheckLicense())
                    {
                        XSecureUnity.instance.LaunchXSecure();
                        Dispose();
                    }
                    else
                    {
                        MainActions.Instance.ShowMainwindowAction(null);
                    }
                }
            };
            ExceptionMessageUnity.DealWithPluginExceptionAction = (dispatcher, commonData, exception, apiName) =>
            {
                // These exceptions are only logged: NotImplementedException, RemotingException and
                // the plugin-busy message never raise a dialog.
                if (exception is NotImplementedException || exception is RemotingException || exception.Message.Equals("Plugin is in busy"))
                {
                    Logger.Error("TruckManager.log", "doesn't popup for this exception ", exception);
                    return;
                }
                // When Check() passes, the error joins the collected messages; when the
                // ApplyAllError scene check passes, it is only logged. Otherwise a box is queued
                // on the UI thread, titled with host name, device type and API name. Type and
                // stack trace are added when IsShowDetailInErrorMsgWindow is set.
                if (TruckErrorMessageUnity.Instance.Check())
                {
                    TruckErrorMessageUnity.Instance.AddErrorMsg(new CommonMessageModel()
                    {
                        ConfigurationPart = apiName,
                        Data = commonData,
                        Message = exception.Message,
                    });
                }
                else if (TruckErrorMessageUnity.Instance.Check(ErrorMessageScene.ApplyAllError))
                {
                    Logger.Error("TruckManager.log", "Apply All Error:", exception);
                }
                else
                {
                    DispatcherHelper.UIDispatcher.CheckBeginInvokeOnUI(() => MessageBoxManager.Show(System.Windows.Application.Current.MainWindow,
                        ConfigDataCache.IsShowDetailInErrorMsgWindow
                            ? $"Type: {exception.GetType()}\r\n Message: {exception.Message}{exception.StackTrace}"
                            : exception.Message
                        ,
                        $@"{commonData.HostName}({commonData.DeviceType}) {apiName}",
                        MessageBoxImage.Error, MessageBoxButton.OK));
                }
            };
        }

        public static void Dispose(bool isAll)
        {
            try
            {
                // The mutex is released and the data cache disposed on every call. Plugin
                // processes are killed and the application shut down only when isAll is true. If
                // any step throws, both are done anyway, whatever isAll was.
                Logger.Info("Dispose.log", "Begin Dispose");

                Logger.Info("Dispose.log", "Dispose SingleInstance");
                SingleInstance.ReleaseMutex();

                Logger.Info("Dispose.log", "Dispose DataCache(call plugin's Dispose() method)");
                DataCache.Instance.Dispose();

                if (isAll)
                {
                    Logger.Info("Dispose.log", "Kill plugin process begin");
                    DisposePluginProcess();
                    Logger.Info("Dispose.log", "Kill plugin process end");

                    Logger.Info("Dispose.log", "Dispose main progress(call Shutdown() command)");
                    Dispose();
                }
                Logger.Info("Dispose.log", "End Dispose");
            }
            catch (Exception e)
            {
                Logger.Error("Dispose.log", "Dispose global data error", e);
                DisposePluginProcess();
                Dispose();
            }
        }

        public static void Dispose()
        {
            // Queues shutdown of the dispatcher at Send priority, then ends the application;
            // Application.Shutdown has to run on the UI thread.
            Application.Current.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
            System.Windows.Application.Current.Shutdown();
        }

        public static bool DisposePluginProcess()
        {
            // Returns true when any process with the plugin name was found, even if killing it
            // failed, and false when none was found. Each kill is caught and logged so that one
            // failure does not stop the rest.
            bool result = false;
            Process[] processesByName = Process.GetProcessesByName("TruckPluginProcess");
            foreach (Process process in processesByName)
            {
                try
                {
                    result = true;
                    // A process that exited after the lookup is skipped, since Kill would throw on
                    // it.
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                    Logger.Info("Dispose.log", "Kill plugin process");
                }
                catch (Exception exception)
                {
                    Logger.Error("Dispose.log", "Kill plugin process error", exception);
                }
            }
            return result;
        }
        /// <summary>
        /// Init检查增加防止误关闭处理。
        /// </summary>
        /// <returns></returns>
        public static bool CheckProcess()
        {
            Process[] pluginProcessesByName = Process.GetProcessesByName("TruckPluginProcess");
            Process[] uiProcessesByName = Process.GetProcessesByName("TruckManager");
            // True only when no plugin process runs and at most one process has the UI name: 0
            // plugins and 1 UI process give true, while 2 UI processes give false.
            return ((pluginProcessesByName.Length == 0) && (!(uiProcessesByName.Length > 1)));
        }
    }
}
