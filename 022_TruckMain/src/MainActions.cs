/*
 * Process-wide singleton through which the startup code and the view models reach each other:
 * callbacks for showing windows, the wizard windows currently open and two status flags. Dispose
 * clears the callbacks and window references but leaves IsCanLoadedFile and IsSavedConfigFile as
 * they are.
 */
using System;
using System.Windows;

namespace Truck.Main
{
    public class MainActions : IDisposable
    {
        public static readonly MainActions Instance = new MainActions();

        /// <summary>
        /// Private so that Instance is the only object.
        /// </summary>
        private MainActions()
        {
        }
        public Action<Action> ShowMainwindowAction { get; set; }
        public bool IsCanLoadedFile { get; set; }
        public Action ShowWizardWelcomeAction { get; set; }
        public Action<bool> ShowLicensewindowAction { get; set; }
        public Action<bool> ShowMainElementAction { get; set; }
        public Action<bool> DisposeAction { get; set; }
        public Window WizardWindow { get; set; }
        public Window WelcomeWindow { get; set; }
        public Window WizardEditWindow { get; set; }
        public bool IsSavedConfigFile { get; set; }

        public void Dispose()
        {
            ShowMainwindowAction = null;
            ShowWizardWelcomeAction = null;
            ShowLicensewindowAction = null;
            ShowMainElementAction = null;
            DisposeAction = null;
            WizardWindow = null;
            WizardEditWindow = null;
            WelcomeWindow = null;
        }
    }
}
