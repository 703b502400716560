/*
 * Builds the first-level parameters from the wizard's video and audio settings and sends them to
 * remote plugins through SetConfiguration. The single-plugin overload reads the wizard data from
 * the WizardDataCache instance, while the other overload goes through every product of every
 * selected device in the wizard data it is given. Both overloads build the parameters with
 * GetFirstLevelConfiguration, and when that returns null they log an error and send nothing. A
 * failed SetConfiguration call is logged and passed to
 * ExceptionMessageUnity.DealWithPluginExceptionAction, so that callback has to be assigned before
 * any plugin call fails.
 */
using System;
using Lib.Base;
using Truck.Configuration.IPlugin;
using Truck.Configuration.TruckSetup;
using Truck.Host;
using Truck.Model.Configuration;
using Truck.Model.Configuration.Wizard;
using Truck.Unity.Configuration.Data;

namespace Truck.Unity.Configuration.Lib
{
    /// <summary>
    /// 一级参数
    /// </summary>
    public static class FirstLevelUnity
    {
        /// <summary>
        /// 一级参数下放到一个plugin
        /// </summary>
        /// <param name="plugin"></param>
        public static void SetFirstlevelSettingToPlugin(Plugin plugin, CommonData commonData)
        {
            if (plugin == null)
            {
                Logger.Error("TruckManager.log", $" SetFirstlevelSettingToPlug error,plugin is null");
                return;  
            }
         
            // Uses the cached wizard data, not the data of the device passed in.
            var fileLevelConfiguration = GetFirstLevelConfiguration(WizardDataCache.Instance.GetWizardData());

            if (fileLevelConfiguration == null)
            {
                Logger.Error("TruckManager.log", $" [GetFirstLevelConfiguration] return data is null");
                return;
            }
    
            try
            {
                // The log line includes the full configuration serialized as JSON.
                Logger.Debug("TruckManager.log", $"hostname {commonData.HostName} prodcut {plugin.RemotePlugin.GetProductType()} ,is online {commonData.IsOnline},Set first level config:{fileLevelConfiguration.ToJsonInTM()}");
                plugin.RemotePlugin.SetConfiguration(fileLevelConfiguration);
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", $" SetFirstlevelSettingToPlug error",ex);
                // Passes no dispatcher and labels the failed operation as "SetConfiguration".
                ExceptionMessageUnity.DealWithPluginExceptionAction(null, commonData, ex, "SetConfiguration");
            }
        }

        /// <summary>
        /// 一级参数下放到当前配置中的plugin
        /// </summary>
        public static void SetFirstlevelSettingToPlugin(WizardData wizardData)
        {
            wizardData.DeviceSelectList.ForEach(commonData =>
            {
                if (commonData.Products == null)
                {
                    // A return inside the ForEach lambda skips only this device and moves on to
                    // the next one.
                    return;
                }

                commonData.Products.ForEach(product =>
                {
                    // Products without a plugin or remote proxy are skipped without logging.
                    if (product.Plugin == null || product.Plugin.RemotePlugin == null)
                    {
                        return;
                    }

                    // A new configuration object is built for each product. If the required fields
                    // are blank, the error is therefore logged once per product.
                    var configuration = GetFirstLevelConfiguration(wizardData);
                    if (configuration == null)
                    {
                        Logger.Error("TruckManager.log", $" [GetFirstLevelConfiguration] return data is null");
                        return;
                    }
                    try
                    {
                        product.Plugin.RemotePlugin.SetConfiguration(configuration);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("TruckManager.log", $"DeviceType:{commonData.DeviceType} HostName:{commonData.HostName} SetFirstlevelSettingToPlug error",ex);
                        // An exception from one plugin does not stop the loop, and the remaining
                        // products still receive the configuration.
                        ExceptionMessageUnity.DealWithPluginExceptionAction(null, commonData, ex, "SetConfiguration");
                    }
                });
            });
        }

        /// <summary>
        /// 比较当前配置文件值和默认值
        /// </summary>
        /// <param name="wizardData"></param>
        /// <returns></returns>
        private static FirstLevelConfiguration GetFirstLevelConfiguration(WizardData wizardData)
        {
            try
            {
                // Only the codec, bitrate and format fields are required. StandardFormate and
                // Nbmono are passed on even if they are blank.
                if (string.IsNullOrWhiteSpace(wizardData.AVSettingModel.Video.CodecIntra) ||
                    string.IsNullOrWhiteSpace(wizardData.AVSettingModel.Video.Bitrate) ||
                    string.IsNullOrWhiteSpace(wizardData.AVSettingModel.Video.Formate))
                {
                    return null;
                }
               
                FirstLevelConfiguration firstLevelConfiguration = new FirstLevelConfiguration();
                // The parameter names differ from the source fields: FieldRate comes from
                // StandardFormate and Resolution comes from Formate.
                firstLevelConfiguration.SetParameterValue("FieldRate", wizardData.AVSettingModel.Video.StandardFormate);
                firstLevelConfiguration.SetParameterValue("Resolution", wizardData.AVSettingModel.Video.Formate);
                firstLevelConfiguration.SetParameterValue("CodecIntra", wizardData.AVSettingModel.Video.CodecIntra);
                firstLevelConfiguration.SetParameterValue("Bitrate", wizardData.AVSettingModel.Video.Bitrate);
                firstLevelConfiguration.SetParameterValue("NumberOfAudioTracks", wizardData.AVSettingModel.Audio.Nbmono);
          
                return firstLevelConfiguration;
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", $" GetFirstLevelConfiguration error", ex);
                // Any exception, including a null member in the wizard data, ends up as null, and
                // callers treat null as "nothing to send".
                return null;
            }
        }
    }
}
