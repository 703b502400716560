using System;
using Truck.Model.Configuration;
using Truck.Model.Configuration.Wizard;

namespace Truck.Controls.Configuration
{
    /// <summary>
    /// Delgates for communication between ConfigurationTruck objects
    /// </summary>
    public static class ConfigurationActions
    {
        #region Public Properties

        /// <summary>
        /// Select device in device directory. 
        /// </summary>
        public static Action<CommonData> SelectDeviceAction { get; set; }

        /// <summary>
        /// Set the timer from from busy usercontrol active. 
        /// </summary>
        public static Action<bool> NotifyTimerAction { get; set; }

        /// <summary>
        /// Notify main window is busy. 
        /// </summary>
        public static Action<bool> NotifyMainBusyAction { get; set; }

        /// <summary>
        /// Show wizardwindow. 
        /// </summary>
        public static Action<bool> ShowWizardwindowAction { get; set; }

        /// <summary>
        /// Ask question in mainform. 
        /// </summary>
        public static Action<string> ShowWizardQuestionAction { get; set; }

        /// <summary>
        /// Show wizard edit window. 
        /// </summary>
        public static Action ShowWizardEditwindowAction { get; set; }

        /// <summary>
        /// Action to save the configuration to startup file. 
        /// </summary>
        public static Action<string> SaveConfigFileAction { get; set; }

        /// <summary>
        /// Load wizarddata
        /// </summary>
        public static Action<WizardData> LoadWizardDataAction { get; set; }

        #endregion Public Properties
    }
}
