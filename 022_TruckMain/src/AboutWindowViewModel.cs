/*
 * Supplies the About dialog's version text and two commands. One opens the user help file named in
 * ConfigDataCache.UserHelp, from the Help folder under the current directory. The other calls the
 * close action passed in by the window.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using Truck.Unity.Configuration.Data;
using static System.Environment;

namespace Truck.Main
{
    class AboutWindowViewModel : ViewModelBase
    {
        private readonly Action _actionHandle;
        public AboutWindowViewModel(Action action)
        {
            _actionHandle = action;
            HyperlinkCommand = new RelayCommand(() => Process.Start(Path.Combine(CurrentDirectory + "\\Help", ConfigDataCache.UserHelp)));
            CloseWindowCommand = new RelayCommand(() => { _actionHandle.Invoke(); });
        }

        public string VersionNumber => $@"Version {Assembly.GetExecutingAssembly().GetName().Version}";

        public ICommand HyperlinkCommand { get; set; }
        public ICommand CloseWindowCommand { get; set; }
    }
}
