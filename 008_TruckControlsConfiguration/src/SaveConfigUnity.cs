/*
 * Saves and restores the configuration as files under the configuration folder, through one shared
 * instance. SaveConfig rewrites the whole folder: config.xml lists each device's folder and plugin
 * files, wizardData.dat holds the wizard JSON, each device folder gets data.dat plus one plugin
 * export per product, and GlobalSummary.sm collects a summary. Import and ImportSingle read
 * config.xml back and feed the files to the plugins. SaveOneConfig, ImportOne and ZipOne do the
 * same for one device folder, which they share through _dirPathOne. Snapshots taken when saving or
 * loading, plus per-device modification flags, drive CheckIfNeedToSave.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Lib.Base;
using Truck.Controls.Common;
using Truck.Controls.Configuration.RightPanel;
using Truck.Host;
using Truck.Model.Configuration;
using Truck.Model.Configuration.Wizard;
using Truck.Model.Configuration.XML;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery;
using Truck.Unity.Configuration.Lib;
using TMConfig = Truck.Model.Configuration.TMConfig;
using Product = Truck.Model.Configuration.Product;
using XnetModel = Truck.Model.Configuration.Wizard.XnetModel;

namespace Truck.Controls.Configuration
{
    public class SaveConfigUnity
    {
        /// <summary>
        /// The single shared instance; the private constructor lets no other instance be created,
        /// so all callers share the snapshots, flags and paths below.
        /// </summary>
        public static readonly SaveConfigUnity Instance = new SaveConfigUnity();
        /// <summary>
        /// Per-device "modified" flags keyed by device GUID, set through
        /// UpdateDeviceModificationStatus and cleared only after a full SaveConfig succeeds.
        /// </summary>
        private readonly SyncDictionary<string, bool> _deviceModificationStatusDictionary;
        /// <summary>
        /// Wizard state captured by BackupLoadedWizardData when a configuration is loaded;
        /// CheckIfLoadedWizardChanged compares the live wizard against it. It is readonly, so it is
        /// refilled in place rather than replaced.
        /// </summary>
        private readonly WizardData _loadedWizardData;
        /// <summary>
        /// Deep copies of the selected devices taken at the start of each SaveConfig;
        /// CheckIfNeedToSave compares the current list against them by JSON.
        /// </summary>
        private readonly SyncListTruck<CommonData> _savedCommonDataList;
        /// <summary>
        /// Devices folder fixed at construction from the then DirPath; later changes to DirPath do
        /// not move it.
        /// </summary>
        private readonly string _devicePath;
        private readonly TMConfig _tmConfig;

        /// <summary>
        /// Folder name searched for in stored device paths when Import and ImportSingle rebase them
        /// onto DataRootPath.
        /// </summary>
        private const string Dir = "Configurations";

        private const string Device = "Devices";
        /// <summary>
        /// Same value as _devicePath at construction; SaveConfig uses it for the device paths it
        /// writes into config.xml.
        /// </summary>
        private readonly string relativeDir;
        /// <summary>
        /// Folder of the last single-device save or import, and the folder ZipOne archives; it
        /// starts as the Devices folder.
        /// </summary>
        private string _dirPathOne;
        private SaveConfigUnity()
        {
            // All three paths come from FileUnity.ConfigurationPath at construction, so DirPath,
            // _devicePath and relativeDir agree until DirPath is set again.
            DirPath = FileUnity.ConfigurationPath;
            _devicePath = Path.Combine(DirPath, Device);
            relativeDir = Path.Combine(FileUnity.ConfigurationPath, Device);
            _dirPathOne = _devicePath;
            _tmConfig = new TMConfig();
            _savedCommonDataList = new SyncListTruck<CommonData>();
            _loadedWizardData = new WizardData();
            _deviceModificationStatusDictionary = new SyncDictionary<string, bool>();
        }
      
        /// <summary>
        ///     只有复制设备的时候才作用
        /// </summary>
        public static string CopyDeviceType { get; set; }
        /// <summary>
        ///     只有复制设备的时候才作用
        /// </summary>
        public static bool HadCopy { get; set; }
        /// <summary>
        /// Deserialized copy of the wizard data taken at the last SaveConfig; it stays null until
        /// the first save, and CheckIfNeedToSave uses that to tell "never saved" from "saved".
        /// </summary>
        public WizardData SavedWizardData { get; private set; }
        public string DirPath { get; set; }
        /// <summary>
        /// 重新加载配置后被保存起来的原始配置
        /// 以作对比
        /// </summary>
        /// <returns></returns>
        public SyncListTruck<CommonData> GetSavedCommonDataList()
        {
            // Returns the live snapshot list itself, not a copy.
            return _savedCommonDataList;
        }
        /// <summary>
        /// Deletes the folder and all its contents if it exists; errors are logged and swallowed,
        /// so the caller goes on even if the delete failed.
        /// </summary>
        public void DeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", e.Message);
            }
        }

        /// <summary>
        /// Returns what should be written as a device's data.dat. When the device has a right
        /// panel, the NIC list is taken from that panel's view model and set on a shallow clone, so
        /// the stored record has the panel's current NIC edits and the live object is not changed.
        /// </summary>
        private CommonData GetCurrentData(CommonData data)
        {
            if (data == null) return null;

            CommonData cloneData;
            if (data.ViewPanel != null)
            {
                // Direct cast: a panel whose DataContext is not a RightPanelViewModelBase throws
                // InvalidCastException, which SaveConfig's outer catch reports.
                RightPanelViewModelBase baseData = (RightPanelViewModelBase)data.ViewPanel.DataContext;
                cloneData = data.Clone(false);
                cloneData.HostNicDtos = NicModel.ConvertToHostNicDtosList(baseData.NicList);
            }
            else
            {
                // Without a panel the live object is returned as is, so no clone is made.
                cloneData = data;
            }

            return cloneData;
        }

        /// <summary>
        /// 存储全局配置
        /// </summary>
        /// <param name="wizardData"></param>
        /// <param name="commonDatas"></param>
        private void SaveGlobalSummaryFile(WizardData wizardData, IEnumerable<CommonData> commonDatas)
        {
            // Builds the summary XML in memory: AV parameters, one Ethernet entry per wizard
            // ethernet, one XNet entry per Xnet, and one Device entry per saved device.
            GlobalSummry summary = new GlobalSummry
            {
                TM = new TM()
                {
                    AVSetting = new AVSetting()
                }
            };
            Parameter nbmono = new Parameter()
            {
                Name = "Nbmono",
                Value = wizardData.AVSettingModel.Audio.Nbmono,
            };
            summary.TM.AVSetting.Parameter.Add(nbmono);
            Parameter bitRate = new Parameter()
            {
                Name = "Bitrate",
                Value = wizardData.AVSettingModel.Video.Bitrate,
            };
            summary.TM.AVSetting.Parameter.Add(bitRate);
            Parameter codecIntra = new Parameter()
            {
                Name = "CodecIntra",
                Value = wizardData.AVSettingModel.Video.CodecIntra,
            };
            summary.TM.AVSetting.Parameter.Add(codecIntra);
            Parameter format = new Parameter()
            {
                Name = "Format",
                Value = wizardData.AVSettingModel.Video.Formate,
            };
            summary.TM.AVSetting.Parameter.Add(format);
            Parameter standardFormat = new Parameter()
            {
                Name = "StandardFormat",
                Value = wizardData.AVSettingModel.Video.StandardFormate,
            };
            summary.TM.AVSetting.Parameter.Add(standardFormat);
            //以太网
      
            summary.TM.Ethernets = new Ethernets();
            foreach (var ethernet in wizardData.Ethernets)
            {
                Ethernet eth = new Ethernet();
                Parameter gateway = new Parameter()
                {
                    Name = "GatewayMask",
                    Value = ethernet.GatewayMask,
                };
                eth.Parameter.Add(gateway);
                Parameter lan = new Parameter()
                {
                    Name = "LanName",
                    Value = ethernet.LanName,
                };
                eth.Parameter.Add(lan);
                Parameter subnet = new Parameter()
                {
                    Name = "SubnetMask",
                    Value = ethernet.SubnetMask,
                };
                eth.Parameter.Add(subnet);
                summary.TM.Ethernets.Ethernet.Add(eth);
            }
            //Xnet
            summary.TM.XNets = new XNets();
            foreach (var xnetModel in wizardData.XnetList)
            {
                XNet xNet = new XNet();
                Parameter xNetName = new Parameter()
                {
                    Name = "XnetName",
                    Value = xnetModel.XnetName,
                };
                xNet.Parameter.Add(xNetName);
                Parameter xNetNumber = new Parameter()
                {
                    Name = "XnetNumber",
                    Value = xnetModel.XnetsCount.ToString(CultureInfo.InvariantCulture),
                };
    
                xNet.Parameter.Add(xNetNumber);
                summary.TM.XNets.XNet.Add(xNet);
            }

            summary.Device=new Model.Configuration.XML.Devices();
            foreach (CommonData data in commonDatas)
            {
                Model.Configuration.XML.Device device = new Model.Configuration.XML.Device();
                Parameter deviceType = new Parameter()
                {
                    Name = "DeviceType",
                    Value = data.DeviceType,
                };
                device.Parameter.Add(deviceType);
                Parameter name = new Parameter()
                {
                    Name = "DeviceName",
                    Value = data.HostName,
                };
                device.Parameter.Add(name);
                device.Product=new Products();
                // Device folder name with ':' replaced by '_'. When called from SaveConfig the
                // device GUIDs have already been swapped to UniqueGuid, so this points at the
                // folder just written.
                string path = Path.Combine(_devicePath, data.DeviceGuid.Replace(":","_"));
                data.Products.ForEach(item =>
                {
                    try
                    {
                        if (item.Plugin == null) return;
                        // Only products with a plugin and an existing
                        // "<type>_<version>_plugindata.sm" file in that folder add a Product
                        // entry; other products are left out of the summary without an error.
                        var fileName = $"{item.ProductType}_{item.ProductVersion}_plugindata.sm";
                        var filePath = Path.Combine(path, fileName);
                        if (File.Exists(filePath))
                        {
                            Model.Configuration.XML.Product product = File.ReadAllText(filePath).ToObjectFromXmlInTM<Model.Configuration.XML.Product>();
                            device.Product.ProductCollection.Add(product);
                        }
                      
                    }
                    catch (Exception e)
                    {
                        // A bad product file is logged and skipped, so one product cannot stop the
                        // summary from being written.
                        Logger.Error("TruckManager.log",$"save configuration error: {item.ProductType}_{item.ProductVersion}",e);
                    }
                });
                summary.Device.DeviceCollection.Add(device);
            }

            var xmlPath = Path.Combine(DirPath, "GlobalSummary.sm");
            // The summary is written under DirPath, while config.xml and wizardData.dat go under
            // FileUnity.ConfigurationPath; the two are the same folder unless DirPath was set
            // elsewhere.
            summary.ToXmlFileInTM(xmlPath);
        }
        /// <summary>
        /// Full save of the workspace: snapshot, wipe the configuration folder, rewrite every
        /// device folder and the index files, then clear the modification flags. Any failure shows
        /// a warning, is logged and is rethrown.
        /// </summary>
        public void SaveConfig(List<CommonData> commonDatas)
        {
            try
            {
                // The snapshot is taken first, from the in-memory caches, so CheckIfNeedToSave
                // compares later edits with the state being saved now.
                BackupSavedConfig();
                _tmConfig.Config.DataName = "wizardData.dat";
                _tmConfig.Config.Path = DirPath;
                // The whole configuration folder is removed, so devices not in commonDatas lose
                // their saved folders and config.xml lists only this call's devices.
                DeleteDirectory(FileUnity.ConfigurationPath);
                _tmConfig.Config.Path = FileUnity.ConfigurationPath;

                // Works on a deep clone of the wizard data, so the GUID swaps below change the
                // saved wizard JSON but not the live wizard cache.
                var wizardData = WizardDataCache.Instance.Clone(true);
                _tmConfig.Devices.DevicesList.Clear();
                // Each saved device's DeviceGuid is replaced by its UniqueGuid, both in the wizard
                // clone and on the live device object. The wizard entries are matched while data
                // still has its old GUID, so this order is required. For example data "A" with
                // UniqueGuid "U": wizard entries "A" become "U", then data becomes "U" and is
                // stored in Devices\U.
                foreach (CommonData data in commonDatas)
                {
                    foreach (var commonData in wizardData.DeviceSelectList)
                    {
                        if (commonData.DeviceGuid.Equals(data.DeviceGuid))
                        {
                            commonData.DeviceGuid = commonData.UniqueGuid;
                        }
                    }

                    foreach (XnetModel xnetModel in wizardData.XnetList)
                    {
                        foreach (CommonData commonData in xnetModel.XnetList)
                        {
                            if (commonData.DeviceGuid.Equals(data.DeviceGuid))
                            {
                                commonData.DeviceGuid = commonData.UniqueGuid;
                            }
                        }
                    }
                    // Changes the live object too, so after saving, callers see the UniqueGuid as
                    // the device's GUID.
                    data.DeviceGuid = data.UniqueGuid;

                    Model.Configuration.Device device = new Model.Configuration.Device
                    {
                        DeviceId = data.DeviceGuid,
                        Path = Path.Combine(relativeDir, data.DeviceGuid),
                        DeviceData = "data.dat",
                    };
                    if (!Directory.Exists(device.Path))
                    {
                        Directory.CreateDirectory(device.Path);
                    }

                    string dataStr = GetCurrentData(data).ToJsonInTM();
                    File.WriteAllText(Path.Combine(device.Path, device.DeviceData), dataStr);
                    // Each plugin writes its own "<type>_<version>_plugindata.dat"; the file name
                    // is added to the device's plugin list only after the export succeeds, so
                    // config.xml names only exported files.
                    data.Products.ForEach(product =>
                    {
                        try
                        {
                            if (product.Plugin == null) return;
                            var fileName = $"{product.ProductType}_{product.ProductVersion}_plugindata.dat";
                            product.Plugin.RemotePlugin.ExportConfigFile(Path.Combine(device.Path, fileName));
                            device.Plugins.Plugindatas.Add(fileName);
                        }
                        catch (Exception e)
                        {
                            // A failed export is logged and passed to the plugin exception
                            // handler; the loop goes on with the next product and the save is not
                            // aborted.
                            Logger.Error("TruckManager.log",$"save configuration error: {product.ProductType}_{product.ProductVersion}",e);
                            ExceptionMessageUnity.DealWithPluginExceptionAction.Invoke(null, data, e, "ExportConfigFile");
                        }
                    });
                    _tmConfig.Devices.DevicesList.Add(device);
                }

                // Written after all device folders, so config.xml lists each device with the
                // plugin files actually exported.
                _tmConfig.ToXmlFileInTM(Path.Combine(FileUnity.ConfigurationPath, "config.xml"));
                File.WriteAllText(Path.Combine(_tmConfig.Config.Path, _tmConfig.Config.DataName), wizardData.ToJsonInTM());

                //存配置新的方式
                SaveGlobalSummaryFile(wizardData, commonDatas);

                // Flags are cleared only on success; a thrown save leaves them set, so the save
                // stays needed.
                ResetAllDeviceModificationStatus();
            }
            catch (Exception e)
            {
                MessageBoxManager.ShowWarning("save config error,exception:" + e.Message, MessageBoxButton.OK);
                Logger.Error("TruckManager.log", $"save config error", e);
                // Rethrown after the warning so the caller also sees the failure.
                throw;
            }
        }
        /// <summary>
        /// 备份原始配置
        /// </summary>
        private void BackupSavedConfig()
        {
            //wizardData
            SavedWizardData = WizardDataCache.Instance.GetWizardData().ToJsonInTM().ToObjectInTM<WizardData>();

            //commonDatas
            _savedCommonDataList.Clear();
            var copyCommondatas = DataCache.Instance.GetSelectsCacheData();
            foreach (var copyCommondata in copyCommondatas)
            {
                // Each device is deep-copied through JSON, then its Plugin references are copied
                // back by index, so the snapshot keeps the same plugin objects as the live data.
                // The index loop relies on the round trip keeping the order and count of Products.
                var cloneCommondata = copyCommondata.ToJsonInTM().ToObjectInTM<CommonData>();
                //save Product
                for (int i = 0; i < copyCommondata.Products.Count; i++)
                {
                    cloneCommondata.Products[i].Plugin = copyCommondata.Products[i].Plugin;
                }

                _savedCommonDataList.Add(cloneCommondata);
            }
        }

        /// <summary>
        /// Parses the loaded wizard JSON and copies its AV settings, device list, Xnets, name and
        /// ethernets into the existing _loadedWizardData, then marks it as loaded. It should run
        /// after a configuration is loaded, before CheckIfLoadedWizardChanged is asked.
        /// </summary>
        public void BackupLoadedWizardData(string wizardJson)
        {
            var loadedWizardData = wizardJson.ToObjectInTM<WizardData>();

            _loadedWizardData.AVSettingModel = null;
            _loadedWizardData.AVSettingModel = loadedWizardData.AVSettingModel;

            _loadedWizardData.DeviceSelectList.Clear();
            _loadedWizardData.DeviceSelectList.AddRange(loadedWizardData.DeviceSelectList);

            _loadedWizardData.XnetList.Clear();
            _loadedWizardData.XnetList.AddRange(loadedWizardData.XnetList);

            _loadedWizardData.ConfigurationName = null;
            _loadedWizardData.ConfigurationName = loadedWizardData.ConfigurationName;

            _loadedWizardData.Ethernets.Clear();
            _loadedWizardData.Ethernets.AddRange(loadedWizardData.Ethernets);

            // Only this copy is flagged; CheckIfNeedToSave reads isLoadData from the live wizard
            // cache, not from here.
            _loadedWizardData.isLoadData = true;
        }

        public bool Zip(string name)
        {
            // The archive is always written fresh; the callers have confirmed the overwrite.
            if (File.Exists(name))
            {
                File.Delete(name);
            }
            // Archives the whole DirPath folder into the given file and returns the zip helper's
            // result.
            return DirPath.ZipFile(name);
        }

        /// <summary>
        /// 导入数据  的时候
        /// 需要一个事件传过去，不能直接用RightPanel操作
        /// </summary>
        /// <param name="data"></param>
        ///
        public void Import(CommonData data)
        {
            try
            {
                // The index is read from Instance.DirPath, the shared instance's current folder.
                var configPath = Path.Combine(Instance.DirPath, "config.xml");
                TMConfig tmConfig = File.ReadAllText(configPath).ToObjectFromXmlInTM<TMConfig>();
                // Every config.xml entry whose DeviceId equals this device's GUID is tried;
                // usually there is one, and none means nothing is imported.
                var datas = tmConfig.Devices.DevicesList.Where(item => item.DeviceId.Equals(data.DeviceGuid));
                foreach (var device in datas)
                {
                    try
                    {
                        // Rebases the stored absolute path onto DataRootPath by keeping the part
                        // from "Configurations" on; for example "D:\a\Configurations\Devices\x"
                        // becomes "Configurations\Devices\x", and the plugin files are read from
                        // the same rebased folder. If "Configurations" is absent,
                        // IndexOf gives -1, Remove throws, and only this device is skipped through
                        // the catch below.
                        var filePath = device.Path.Remove(0, device.Path.IndexOf(Dir, StringComparison.Ordinal));
                        filePath = Path.Combine(FileUnity.DataRootPath, filePath, device.DeviceData);
                        Logger.Info("TruckManager.log", $"Import file path: {filePath}");
                        CommonData cacheData = File.ReadAllText(filePath).ToObjectInTM<CommonData>();
                        // A data file that parses to null, or that belongs to another GUID, is
                        // skipped, so only a matching record changes the device.
                        if (cacheData == null) continue;

                        if (!data.DeviceGuid.Equals(cacheData.DeviceGuid)) continue;

                        // The device is marked as an offline device built from a configuration
                        // file before its plugins are loaded.
                        data.IsOnline = false;
                        data.IsLoadConfigData = true;
                        data.InintRightPanelType = InintRightPanelType.NewConfiguration;
                        //将配置文件中配置的productVersion修改为本地
                        data.Products.ForEach(item =>
                        {
                            // Each product's version is swapped for the version found locally; if
                            // no local plugin exists an error message is queued and the stored
                            // version is kept. For example a stored "Cam 1.2" with a local "1.3"
                            // becomes "Cam 1.3".
                            var tuple = FileUnity.ExistFileForImport(item.ProductType.Trim(), item.ProductVersion);
                            if (!tuple.Item1)
                            {
                               var commonMessageModel = new CommonMessageModel()
                                {
                                    Data = data,
                                    Message =  $"plugin is not available in local, please connect to the product to download the plugin."
                                };
                                TruckErrorMessageUnity.Instance.AddErrorMsg(commonMessageModel);
                            }
                            item.ProductVersion = tuple.Item1 ? tuple.Item2 : item.ProductVersion;
                        });
                        // For each loaded plugin, every listed plugin file whose name begins with
                        // that product's type is imported from the same folder as data.dat. A file
                        // that fails to import is only logged, so the other files are still tried.
                        LoadPluginUnity.LoadPlugin(data, (plugin, product) =>
                        {
                            device.Plugins.Plugindatas.ForEach(item =>
                            {
                                {
                                    if (plugin != null && item.StartsWith(product.ProductType))
                                    {
                                        try
                                        {
                                            plugin.RemotePlugin.ImportConfigFile(Path.Combine(Path.GetDirectoryName(filePath), item),
                                                data.IsLoadInfrastructureData);
                                        }
                                        catch (Exception e)
                                        {
                                            Logger.Error("TruckManager.log", "ImportConfigFile error", e);
                                        }
                                    }
                                }
                            });
                        });
                    }
                    catch (Exception e)
                    {
                        // Per-device errors (bad path, missing or unreadable data.dat) are logged
                        // and the next matching entry is tried.
                        Logger.Error("TruckManager.log", "load configuration error", e);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when config.xml is missing or cannot be parsed; nothing is imported and
                // the caller is not told.
                Logger.Error("TruckManager.log", "load configuration error", e);
            }
        }

        /// <summary>
        /// Same as Import, but only the given product is version-checked and loaded.
        /// </summary>
        public void ImportSingle(CommonData data, Product product)
        {
            try
            {
                var configPath = Path.Combine(Instance.DirPath, "config.xml");
                TMConfig tmConfig = File.ReadAllText(configPath).ToObjectFromXmlInTM<TMConfig>();
                var datas = tmConfig.Devices.DevicesList.Where(item => item.DeviceId.Equals(data.DeviceGuid));

                foreach (var device in datas)
                {
                    try
                    {
                        var filePath = device.Path.Remove(0, device.Path.IndexOf(Dir, StringComparison.Ordinal));
                        filePath = Path.Combine(FileUnity.DataRootPath, filePath, device.DeviceData);
                        Logger.Info("TruckManager.log", $"Import file path: {filePath}");
                        CommonData cacheData = File.ReadAllText(filePath).ToObjectInTM<CommonData>();
                        if (cacheData == null) continue;

                        if (!data.DeviceGuid.Equals(cacheData.DeviceGuid)) continue;

                        data.IsOnline = false;
                        data.IsLoadConfigData = true;
                        data.InintRightPanelType = InintRightPanelType.NewConfiguration;
                        data.Products.ForEach(item =>
                        {
                            // Products are compared with Equals; only the one matching the given
                            // product is version-checked.
                            if (!item.Equals(product)) return;
                            var tuple = FileUnity.ExistFileForImport(item.ProductType.Trim(), item.ProductVersion);
                            if (!tuple.Item1)
                            {
                                var commonMessageModel = new CommonMessageModel()
                                {
                                    Data = data,
                                    Message = $"plugin is not available in local, please connect to the product to download the plugin."
                                };
                                TruckErrorMessageUnity.Instance.AddErrorMsg(commonMessageModel);
                            }
                            item.ProductVersion = tuple.Item1 ? tuple.Item2 : item.ProductVersion;
                        });
                        // Only the given product's plugin is loaded, and its files are matched by
                        // the given product's type prefix.
                        LoadPluginUnity.LoadPluginSigle(data, product, (plugin) =>
                        {
                            device.Plugins.Plugindatas.ForEach(item =>
                            {
                                if (plugin != null && item.StartsWith(product.ProductType))
                                {
                                    try
                                    {
                                        plugin.RemotePlugin.ImportConfigFile(Path.Combine(Path.GetDirectoryName(filePath), item),
                                            data.IsLoadInfrastructureData);
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Error("TruckManager.log", "ImportConfigFile error", e);
                                    }
                                }
                            });
                        });
                    }
                    catch (Exception e)
                    {
                        Logger.Error("TruckManager.log", "load configuration error", e);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "load configuration error", e);
            }
        }
        /// <summary>
        /// single device save message
        /// </summary>
        /// <param name="data"></param>
        public void SaveOneConfig(CommonData data)
        {
            try
            {
                // A device with no GUID gets a new random one here, set on the live object, so
                // repeated saves reuse it.
                data.DeviceGuid = data.DeviceGuid ?? Guid.NewGuid().ToString();
                Model.Configuration.Device device = new Model.Configuration.Device
                {
                    DeviceId = data.DeviceGuid,
                    Path = Path.Combine(_devicePath, string.IsNullOrEmpty(data.HostName) ? data.DeviceGuid : data.HostName),
                    DeviceData = "data.dat"
                };
                // Recorded before any file is written, so ZipOne targets this folder even if a
                // later step fails.
                _dirPathOne = device.Path;
                string dataStr = data.ToJsonInTM();
                if (!Directory.Exists(device.Path))
                {
                    Directory.CreateDirectory(device.Path);
                }
                File.WriteAllText(Path.Combine(device.Path, device.DeviceData), dataStr);
                data.Products.ForEach(product =>
                {
                    try
                    {
                        if (product.Plugin == null) return;
                        // A plugin reporting IsBusy is skipped with no file and no entry, so its
                        // data is not in this save.
                        if (!product.Plugin.RemotePlugin.IsBusy)
                        {
                          
                            var fileName = $"{product.ProductType}_{product.ProductVersion}_plugindata.dat";
                            product.Plugin.RemotePlugin.ExportConfigFile(Path.Combine(device.Path, fileName));
                            device.Plugins.Plugindatas.Add(fileName);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("TruckManager.log", $"save configuration error: {product.ProductType}_{product.ProductVersion}", e);
                        // Export failures go to the same plugin exception handler as in
                        // SaveConfig, and the other products still export.
                        ExceptionMessageUnity.DealWithPluginExceptionAction.Invoke(null, data, e, "ExportConfigFile");
                    }
                });
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "save config error", e);
            }
        }

        /// <summary>
        /// Zips the folder of the last SaveOneConfig or ImportOne, or the Devices folder if neither
        /// has run.
        /// </summary>
        public bool ZipOne(string name)
        {
            return _dirPathOne.ZipFile(name);
        }

        /// <summary>
        /// Run only after a successful SaveConfig, so that all devices count as unmodified
        /// afterwards.
        /// </summary>
        private void ResetAllDeviceModificationStatus()
        {
           _deviceModificationStatusDictionary.Clear();
        }
        /// <summary>
        ///  设备内部发生变化的时候通知到ActiveWorkSpace
        /// </summary>
        public void UpdateDeviceModificationStatus(string guid, bool isModified)
        {
            if (_deviceModificationStatusDictionary.ContainsKey(guid))
            {
                _deviceModificationStatusDictionary[guid] = isModified;
            }
            else
            {
                _deviceModificationStatusDictionary.Add(guid, isModified);
            }
        }

        /// <summary>
        /// 在保存时 日志会比多次的修改次数多
        /// </summary>
        /// <returns></returns>
        public bool CheckAllDeviceModification()
        {
           return _deviceModificationStatusDictionary.Any(device => device.Value);
        }
        /// <summary>
        /// Loads one device from its HostName or GUID folder. Each plugin imports its own
        /// product's file; a device with no products throws at Products[0], and the import is only
        /// logged.
        /// </summary>
        public void ImportOne(CommonData data)
        {
            try
            {
                _dirPathOne = Path.Combine(_devicePath, string.IsNullOrEmpty(data.HostName) ? data.DeviceGuid : data.HostName);
                var pluginDataPath = Path.Combine(_dirPathOne, data.Products[0].ProductType + "_" + data.Products[0].ProductVersion + "_plugindata.dat");
                var dataStr = File.ReadAllText(Path.Combine(_dirPathOne, "data.dat"));
                CommonData common = dataStr.ToObjectInTM<CommonData>();
                common.IsOnline = false;
                common.IsLoadConfigData = true;
                // Plugins are loaded only when the GUID is in the select cache; then the cached
                // object replaces the parsed one and each plugin imports
                // "<type>_<version>_plugindata.dat" and refreshes the online state. Otherwise the
                // parsed record is shown without plugin data.
                if (DataCache.Instance.IsOnlySelectCache(common.DeviceGuid))
                {
                    common = DataCache.Instance.GetOneSelectCacheData(common.DeviceGuid);
                    LoadPluginUnity.LoadPluginAsync(common, (plugin, product) =>
                    {
                        plugin?.RemotePlugin.ImportConfigFile(Path.Combine(Path.GetDirectoryName(pluginDataPath), product.ProductType + "_" + product.ProductVersion + "_plugindata.dat"), data.IsLoadInfrastructureData);
                        common.IsOnline = DiscoveryUnity.IsOnline(common.DeviceGuid);

                    });
                }
                // The right panel is filled on the UI thread through the dispatcher, since
                // InitData works on the view model; its errors are logged there.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    try
                    {
                        common.InintRightPanelType = InintRightPanelType.NewConfiguration;
                        (data.ViewPanel.DataContext as RightPanelViewModelBase)?.InitData(common);

                    }
                    catch (Exception e)
                    {
                        Logger.Error("TruckManager.log", "error", e);
                    }
                });
                // Online state is set from discovery, replacing the false set above, and the
                // record is tied to the caller's panel.
                common.IsOnline = DiscoveryUnity.IsOnline(common.DeviceGuid);
                common.ViewPanel = data.ViewPanel;
            }
            catch (Exception e)
            {
                Logger.Error("TruckManager.log", "load configuration error", e);
            }
        }

        /// <summary>
        /// Tells whether the live wizard differs from the one captured by BackupLoadedWizardData.
        /// It checks device count and GUIDs, AV settings by JSON, ethernets by count and by
        /// matching all three fields, and Xnets by position.
        /// </summary>
        public bool CheckIfLoadedWizardChanged()
        {
            var newWizardData = WizardDataCache.Instance.GetWizardData();
            if (_loadedWizardData != null)
            {
                if (newWizardData.DeviceSelectList.Count != _loadedWizardData.DeviceSelectList.Count)
                {
                    return true;
                }
                // Each current GUID must appear among the loaded ones; with equal counts, a swap
                // is found. For example loaded [A,B] and current [A,C]: both have 2, C is not
                // found, so it returns true.
                if (newWizardData.DeviceSelectList.Any(newCommonData =>
                    _loadedWizardData.DeviceSelectList.Count(x => x.DeviceGuid.Equals(newCommonData.DeviceGuid)) == 0))
                {
                    return true;
                }
                if (!newWizardData.AVSettingModel.ToJsonInTM().Equals(_loadedWizardData.AVSettingModel.ToJsonInTM()))
                {
                    return true;
                }
                if (newWizardData.Ethernets.Count != _loadedWizardData.Ethernets.Count)
                {
                    return true;
                }
                if (newWizardData.Ethernets.Any(newData => _loadedWizardData.Ethernets.Count(x => x.LanName.Equals(newData.LanName) && x.GatewayMask.Equals(newData.GatewayMask) && x.SubnetMask.Equals(newData.SubnetMask)) == 0))
                {
                    return true;
                }
                if (newWizardData.XnetList.Count != _loadedWizardData.XnetList.Count)
                {
                    return true;
                }
                // Xnets are compared index by index, so the same Xnets in another order count as a
                // change. Devices inside each Xnet are matched by GUID only.
                for (var i = 0; i < newWizardData.XnetList.Count; i++)
                {
                    if (newWizardData.XnetList[i].XnetsCount != _loadedWizardData.XnetList[i].XnetsCount
                        || newWizardData.XnetList[i].XnetName != _loadedWizardData.XnetList[i].XnetName
                        || newWizardData.XnetList[i].XnetNumber != _loadedWizardData.XnetList[i].XnetNumber)
                    {
                        return true;
                    }
                    if (newWizardData.XnetList[i].XnetList.Any(
                        newData =>
                             _loadedWizardData.XnetList[i].XnetList.Count(
                                x => x.DeviceGuid.Equals(newData.DeviceGuid)) == 0))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Decides whether saving is needed, checking the wizard first, then the device list, then
        /// the per-device flags; it returns true at the first difference.
        /// </summary>
        public bool CheckIfNeedToSave(List<CommonData> commonDataList)
        {
            var isLoadData = WizardDataCache.Instance.GetWizardData().isLoadData;
            var oldWizardData = SavedWizardData;

            // After a save, any JSON difference from the saved wizard means a change. Before any
            // save, a new (not loaded) configuration always needs saving, and a loaded one needs
            // it only if it differs from the loaded wizard.
            if (oldWizardData != null)
            {
                if (!WizardDataCache.Instance.GetWizardData().ToJsonInTM()
                    .Equals((oldWizardData.ToJsonInTM())))
                {
                    return true;
                }
            }
            else
            {
                if (!isLoadData)
                {//新建的时候，如果没有改变过，则save不亮，否则亮
                    return true;
                }
                if (CheckIfLoadedWizardChanged())
                {//从中加载的时候，如果改变过，则亮
                    return true;
                }
            }
            SyncListTruck<CommonData> cacheCommonDatas = GetSavedCommonDataList();
            // The device list is compared by JSON with the snapshot from the last save, so order
            // and every serialized field count. For example a never-saved new workspace has an
            // empty snapshot and isLoadData false, so it returns true.
            if (cacheCommonDatas.Count > 0)
            {
                if (!commonDataList.ToJsonInTM().Equals(cacheCommonDatas.ToJsonInTM()))
                {
                    return true;
                }
            }
            else
            {
                if (!isLoadData)
                {
                    return true;
                }
            }
            // With no wizard or list difference, the answer comes from the per-device modification
            // flags.
            return CheckAllDeviceModification();

        }
    }
}
