using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Truck.Themes;
using Truck.Unity;

namespace Truck.Main
{
    /// <summary>
    /// Start of TruckManager.exe. The only argument is a .tm file to open (the .tm association
    /// starts the program as TruckManager.exe "%1"). Every exit goes through
    /// StartUpHelper.Dispose, which shuts the application down.
    /// </summary>
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var tmFile = e.Args.Length > 0 ? e.Args[0] : null;

            // A running TruckManager is asked to save and close its session first, since both
            // would share the IPC port, the plug-in processes and the configuration folder.
            if (SingleInstance.IsAppAlreadyRunning() && !CloseOldSession())
            {
                Shutdown();
                return;
            }
            SingleInstance.CreateMutex();

            DispatcherHelper.Initialize();
            // LoadStyle clears the merged dictionaries, so the language comes after it.
            StyleLoadHelper.LoadStyle();
            StyleLoadHelper.LoadLanguage();

            StartUpHelper.Init(tmFile);
            if (MainActions.Instance.ShowLicensewindowAction == null)
            {
                // Init failed before the actions were set; the error is in TruckManager.log.
                Shutdown();
                return;
            }
            // Licence gate: the main window opens only with a valid licence.
            MainActions.Instance.ShowLicensewindowAction(true);
        }

        /// <summary>
        /// Asks the running TruckManager over IPC whether its configuration is saved; if not, the
        /// user chooses there to save it, drop it or cancel. False when the user cancels.
        /// </summary>
        private static bool CloseOldSession()
        {
            try
            {
                // This instance's own channels are opened later, by StartUpHelper.Init.
                ChannelServices.RegisterChannel(new IpcClientChannel(), false);
                var communicate = IPCUnity.GetCommunicate();
                if (!communicate.CheckIsSaved())
                {
                    var result = communicate.PopWindow();
                    if (result == MessageBoxResult.Cancel || result == MessageBoxResult.None)
                    {
                        return false;
                    }
                    if (result == MessageBoxResult.Yes && !communicate.SaveFile())
                    {
                        return false;
                    }
                }
                communicate.ShutDown();
                var current = Process.GetCurrentProcess();
                foreach (var process in Process.GetProcessesByName(current.ProcessName).Where(p => p.Id != current.Id))
                {
                    process.WaitForExit(30000);
                }
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error("TruckManager.log", "Close the running TruckManager error", exception);
                return false;
            }
        }
    }
}
