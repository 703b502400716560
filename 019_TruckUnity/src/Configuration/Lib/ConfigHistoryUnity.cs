/*
 * Keeps a most-recent-first history of configuration file name and path pairs and stores it as XML
 * in a fixed file under the data root. The static constructor works out that path, creates an
 * empty history and fills it from the file if the file exists, so the first use of any static
 * member reads the file. UpdateOneConfigHistory is the only method here that changes the list: it
 * drops an identical entry, trims the tail, puts the new entry first and rewrites the whole file.
 * GetConfigHistoryList hands out the same list object that later updates modify and save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Lib.Base;

namespace Truck.Unity.Configuration.Lib
{
    /// <summary>
    /// 配置文件路径
    /// </summary>
    public class ConfigFileInfo
    {
        /// <summary>
        /// 配置文件名
        /// </summary>
        [XmlElement("ConfigName", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Type = typeof(string))]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string ConfigName { get; set; }

        /// <summary>
        /// 配置文件路径
        /// </summary>
        [XmlElement("ConfigPath", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Type = typeof(string))]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string ConfigPath { get; set; }
    }

    /// <summary>
    /// 配置历史文件路径
    /// </summary>
    [Serializable]
    [XmlRoot("ConfigFileHistory", IsNullable = false)]
    public class ConfigFileHistory
    {
        /// <summary>
        /// 配置历史
        /// </summary>
        [XmlIgnore]
        private SyncListTruck<ConfigFileInfo> _configFileInfoList = new SyncListTruck<ConfigFileInfo>();
        [XmlElement("ConfigFileInfo", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Type = typeof(ConfigFileInfo))]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public SyncListTruck<ConfigFileInfo> ConfigFileInfoList
        {
            get { return _configFileInfoList; }
            set { _configFileInfoList = value; }
        }
    }

    /// <summary>
    /// 配置历史的缓存文件，将导入和导出配置文件的路径保存下来
    /// </summary>
    public static class ConfigHistoryUnity
    {
        /// <summary>
        /// 配置历史缓存文件名
        /// </summary>
        private const string ConfigHistoryFileName = "ConfigHistory.xml";

        /// <summary>
        /// 配置历史缓存文件路径
        /// </summary>
        private static readonly string _filePath;

        /// <summary>
        /// 此次配置的历史缓存对象
        /// </summary>
        private static readonly ConfigFileHistory _configFileHistory;

        /// <summary>
        /// 历史记录存储的条数
        /// </summary>
        private static int _maxHistory = 5;

        /// <summary>
        /// Runs once, before the first access to any static member of this class.
        /// </summary>
        static ConfigHistoryUnity()
        {
            _filePath = Path.Combine(FileUnity.DataRootPath, ConfigHistoryFileName);
            _configFileHistory = new ConfigFileHistory();
            // Must come after the history object is created, because loading fills that object's
            // list.
            LoadFromFile(); 
        }

        /// <summary>
        /// 设置存储的历史记录条数
        /// </summary>
        /// <param name="maxVaule"></param>
        public static void SetMaxHistory(int maxVaule=5)
        {
            // There is no range check, and the new limit only takes effect at the next update.
            _maxHistory = maxVaule;
        }

        /// <summary>
        /// Set by UpdateOneConfigHistory to the path of the most recently recorded configuration.
        /// </summary>
        public static string LoadDataPath = string.Empty;
        public static string ExportDataPath = string.Empty;

        /// <summary>
        /// 获取配置历史集合
        /// </summary>
        /// <returns></returns>
        public static SyncListTruck<ConfigFileInfo> GetConfigHistoryList()
        {
            // Returns the stored list itself, so any change a caller makes to it is written out by
            // the next save.
            return _configFileHistory.ConfigFileInfoList;
        }
        
        /// <summary>
        /// 更新配置历史
        /// </summary>
        /// <param name="configInfo"></param>
        public static void UpdateOneConfigHistory(ConfigFileInfo configInfo)
        {
            try
            {
                // A null argument leaves the history, the file and LoadDataPath unchanged.
                if (configInfo == null)
                {
                    return;
                }

                // This is set before the list is touched, so it keeps the new path even if a later
                // step throws.
                LoadDataPath = configInfo.ConfigPath;
                // Removes any entry whose name and path both match exactly, using a case-sensitive
                // comparison, so recording a file again moves it to the front instead of adding a
                // duplicate.
                _configFileHistory.ConfigFileInfoList.RemoveAll(x => x.ConfigName.Equals(configInfo.ConfigName) && x.ConfigPath.Equals(configInfo.ConfigPath));

                // Removes only the last entry, which is the oldest. With a limit of 5 and 5
                // entries left after removing duplicates, one is dropped and the insert brings the
                // count back to 5. A list already longer than the limit keeps its length.
                if (_configFileHistory.ConfigFileInfoList.Count >= _maxHistory)
                {
                    _configFileHistory.ConfigFileInfoList.RemoveAt(_configFileHistory.ConfigFileInfoList.Count  - 1);
                }

                _configFileHistory.ConfigFileInfoList.Insert(0, configInfo);
         
                // Saving is inside the try block, so a write failure is logged here and does not
                // reach the caller.
                SaveToFile();
            }
            catch (Exception ex)
            {
                Logger.Error("TruckManager.log", "Error in UpdateOneConfigHistory()", ex);
            }
        }

        /// <summary>
        /// 保存到缓存
        /// </summary>
        private static void SaveToFile()
        {
            // Serializes the whole history and replaces the cache file's contents.
            _configFileHistory.ToXmlFileInTM(_filePath);
        }

        /// <summary>
        /// 从缓存中读取
        /// </summary>
        private static void LoadFromFile()
        {
            // With no cache file, the history simply stays empty.
            if (!File.Exists(_filePath))
            {
                return;
            }

            try
            {
                var loadedHistory = _filePath.ToObjectFromXmlFileInTM<ConfigFileHistory>();

                // Clears the list first, so loading replaces its contents instead of adding to
                // them.
                _configFileHistory.ConfigFileInfoList.Clear();

                // A null result leaves the history empty.
                if (loadedHistory != null)
                {
                    _configFileHistory.ConfigFileInfoList.AddRange(loadedHistory.ConfigFileInfoList);
                }
            }
            catch (Exception ex)
            {
                // A file that cannot be read or parsed is logged, and the class still works
                // starting from an empty history.
                Logger.Error("TruckManager.log", "Error in LoadFromFile()", ex);
            }
        }
    }
}
