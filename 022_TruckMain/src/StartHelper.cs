using System;
using System.IO;
using System.Windows.Forms;
using Truck.Controls.Configuration;
using Truck.Main.Wizard;
using Truck.Model.Configuration;
using Truck.Model.Configuration.Wizard;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Lib;

namespace Truck.Main
{
    /// <summary>
    /// Starts a session without the wizard: from a .tm file (QuestionImport), from imported wizard
    /// data, or empty (quick start). FinishData applies WizardData the way the wizard's Finish
    /// does and shows the main window's content.
    /// </summary>
    public class StartHelper
    {
        public WizardData WizardData { get; set; }

        /// <summary>
        /// Asks for a .tm file; empty when the user cancels.
        /// </summary>
        public string GetImportFileName()
        {
            var dialog = new OpenFileDialog
            {
                Title = "Open File",
                Filter = "Truck Manager Config Files|*.tm",
                FileName = string.Empty,
                FilterIndex = 1,
                RestoreDirectory = true,
                DefaultExt = ".tm"
            };
            return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : string.Empty;
        }

        /// <summary>
        /// Unpacks the .tm file into the configuration folder and reads its wizard data. With
        /// isLoadConfig every device takes its saved configuration from the file (SaveConfigUnity
        /// Import); without it only the devices are taken. Null when the file can't be loaded.
        /// </summary>
        public WizardData QuestionImport(bool isLoadConfig, string fileName)
        {
            try
            {
                SaveConfigUnity.Instance.DeleteDirectory(FileUnity.ConfigurationPath);
                if (!fileName.UnZipFile(FileUnity.ConfigurationPath))
                    return null;
                var dataPath = Path.Combine(FileUnity.ConfigurationPath, "wizardData.dat");
                if (!File.Exists(dataPath))
                    return null;
                var json = File.ReadAllText(dataPath);
                var wizardData = json.ToObjectInTM<WizardData>();
                if (wizardData == null)
                    return null;
                wizardData.DeviceSelectList.ForEach(item => item.IsLoadConfigData = isLoadConfig);
                wizardData.isLoadData = true;
                SaveConfigUnity.Instance.BackupLoadedWizardData(json);
                //Later saves go back to this file
                ConfigHistoryUnity.UpdateOneConfigHistory(new ConfigFileInfo
                { ConfigName = Path.GetFileName(fileName), ConfigPath = fileName });
                return wizardData;
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "Load configuration file error: " + fileName, e);
                return null;
            }
        }

        /// <summary>
        /// Quick start: a new, empty configuration (no devices yet, so panelType has none to set).
        /// </summary>
        public void InitData(Action onDone, InintRightPanelType panelType)
        {
            WizardData = new WizardData();
            ConfigHistoryUnity.LoadDataPath = string.Empty;
            FinishData(onDone);
        }

        /// <summary>
        /// Same steps as the wizard's Finish: WizardData becomes the session's data, the devices
        /// are added to the main window's select cache off the UI thread, and onDone (may be null)
        /// runs once the main window's content is shown.
        /// </summary>
        public void FinishData(Action onDone)
        {
            var wizardData = WizardData;
            TruckErrorMessageUnity.Instance.StartReceiveMsg(ErrorMessageScene.NewConfigurationError);
            // The welcome window closes only after a load went ahead.
            MainActions.Instance.IsCanLoadedFile = true;
            WizardViewModel.ShowWizardData(wizardData, null);
            onDone?.Invoke();
        }
    }
}
