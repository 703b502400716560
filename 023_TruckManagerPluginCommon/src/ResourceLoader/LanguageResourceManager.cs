/*
 * Loads, switches and saves the plugin's UI strings as one dictionary merged into the application
 * resources. Initailization must run first: it stores the UI dispatcher and picks the language
 * whose LocationAttribute code equals the UI thread's culture name. LoadResource saves the current
 * dictionary when the language changes, reads the new one from a XAML file or starts it empty,
 * sets the UI thread's cultures and swaps the dictionary into Application.Current.Resources.
 * LocalizationResource reads keys and adds missing ones with their defaults, which Localization
 * writes back to the file.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;
using PRIRORIO.Plugins.Truck.Core;
using PRIRORIO.Plugins.Truck.Core.Logger;

namespace TruckManagerPlugin.Common.ResourceLoader
{
    /// <summary>
    /// 语言资源管理器
    /// </summary>    
    public class LanguageResourceManager
    {
        #region SingleTon

        private static volatile LanguageResourceManager _instance = null;
        private static readonly object lockHelper = new object();


        private LanguageResourceManager()
        {
        }

        /// <summary>
        /// 实体
        /// </summary>
        public static LanguageResourceManager Instance
        {
            get
            {
                // Checked twice: the outer test avoids locking once the instance exists, and the
                // inner one stops a thread that waited on the lock from creating a second
                // instance.
                if (_instance == null)
                {
                    lock (lockHelper)
                    {
                        if (_instance == null)
                            _instance = new LanguageResourceManager();
                    }
                }

                return _instance;
            }
        }

        #endregion SingleTon

        /// <summary>
        /// Null until the first LoadResource, then replaced on each load.
        /// </summary>
        private LanguageResource Resource
        {
            get; set;
        }

        private Dispatcher UIDispatcher { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="dispatcher">Dispatcher</param>
        public void Initailization(Dispatcher dispatcher)
        {
            UIDispatcher = dispatcher;
            // The culture name, e.g. "en-US", must equal some LocalCode exactly, or LanguageCached
            // throws LanguageNotSurportException.
            var name = UIDispatcher.Thread.CurrentUICulture.Name;
            LoadResource(LanguageCached(name));
        }

        private LanguageType LanguageCached(string nativeCode)
        {
            var values = Enum.GetValues(typeof(LanguageType));
            // Maps each LocalCode to its enum member; ToDictionary throws ArgumentException if two
            // members share a code.
            var languageByCode = values.Cast<LanguageType>().ToDictionary(@enum => @enum.GetCustormAttribute<LocationAttribute>().LocalCode);
            Array.Clear(values,0,values.Length);

            if (!languageByCode.ContainsKey(nativeCode))
            {
                throw new LanguageNotSurportException();
            }
            return languageByCode[nativeCode];
        }

        private void ApplyLanguage()
        {
            try
            {
                // Removes each earlier LanguageResource before adding, so only one language
                // dictionary stays merged; errors are logged, not rethrown.
                Application.Current.Resources.ClearType<LanguageResource>();
                Application.Current.Resources.MergedDictionaries.Add(Resource);
            }
            catch (Exception ex)
            {
                LogWritter.WriteLog(ex, "", TraceEventType.Error);
            }
        }


        /// <summary>
        /// 加载资源
        /// </summary>
        /// <param name="language">语言类型</param>
        public void LoadResource(LanguageType language)
        {
            // Must run before LoadResourceDictionary, because saving writes the old Resource,
            // which that call replaces.
            SaveReource(language);

            LoadResourceDictionary(language);

            // With no dispatcher this throws after Resource has already been replaced, and
            // ApplyLanguage is not reached.
            ApplyThreadLanguage(language);

            ApplyLanguage();
        }

        private void SaveReource(LanguageType language)
        {
            // The first load and reloads of the same language write nothing.
            if (Resource != null && language != Resource.LanguageType)
            {
                Localization();
            }
        }

        private void ApplyThreadLanguage(LanguageType language)
        {
            var nativeLanguage = language.GetCustormAttribute<LocationAttribute>().LocalCode;
            if (UIDispatcher == null)
            { throw new NoteInitalizationException(); }
            UIDispatcher.Thread.CurrentCulture = new CultureInfo(nativeLanguage);
            UIDispatcher.Thread.CurrentUICulture = new CultureInfo(nativeLanguage);
        }

        /// <summary>
        /// 加载资源
        /// </summary>
        private void LoadResourceDictionary(LanguageType language)
        {
            var filePath = BuildFilePath(language);
            if (CheckExist(filePath))
            {
                // The file's root element must parse to a LanguageResource, otherwise the cast
                // throws InvalidCastException.
                Resource = (LanguageResource)XamlReader.Parse(File.ReadAllText(filePath));
            }
            else
            {
                // With no file, an empty dictionary tagged with the language is used; keys added
                // by LocalizationResource let Localization create the file later.
                Resource = new LanguageResource()
                {
                    LanguageType = language
                };                
            }
        }

        /// <summary>
        /// 生成文件夹路径
        /// </summary>
        /// <param name="language">语言类型</param>
        /// <returns>
        /// 文件夹路径
        /// </returns>
        private static string BuildFilePath(LanguageType language)
        {
            // Example: LocalCode "xx" gives the base directory followed by
            // \Resource\Language\TruckManagerPlugin.xx.xaml; Localization writes to the same path.
            return AppDomain.CurrentDomain.BaseDirectory + @"\Resource\Language\TruckManagerPlugin." + language.GetCustormAttribute<LocationAttribute>().LocalCode + ".xaml";            
        }

        /// <summary>
        /// 加载资源        
        /// </summary>
        /// <param name="filePath">文件的全路径</param>
        private bool CheckExist(string filePath)
        {   
            return File.Exists(filePath);
        }

        /// <summary>
        /// 本地化资源
        /// </summary>
        public string LocalizationResource(string key, string defaultValue, string defaultSpace = "")
        {
            // Example: defaultSpace "Main." and key "Title" look up "Main.Title".
            if (!defaultSpace.IsNullOrEmpty())
            {
                key = string.Format("{0}{1}", defaultSpace, key);
            }

            // Needs a loaded Resource; a missing key is stored with defaultValue, so it is
            // returned now and written out by the next Localization.
            if (!Resource.Contains(key))
            {
                Resource.Add(key, defaultValue);
            }

            return Resource[key].ToString();
        }

        /// <summary>
        /// 本地化资源	
        /// </summary>
        public void Localization()
        {
            try
            {
                var filePath = BuildFilePath(Resource.LanguageType);

                var dir = Path.GetDirectoryName(filePath);

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                var settings = new XmlWriterSettings
                {
                    Indent = true, 
                    IndentChars = " ", 
                    CloseOutput = true,
                    ConformanceLevel = ConformanceLevel.Document,
                    CheckCharacters = true,
                    NamespaceHandling = NamespaceHandling.Default,
                    Encoding = Encoding.UTF8
                };

                var xamlText = new StringBuilder();
                var writer = XmlWriter.Create(xamlText, settings);
                //将对象（资源字典[Local Applicaiton resources]）序列化为 XAML 作者应用程序
               XamlWriter.Save(Resource, writer);
                // Closing flushes the writer's buffer into xamlText; reading the builder before
                // this could miss the end of the XAML.
                writer.Close();
                // Replaces any existing file for this language; exceptions from any step are
                // caught below and not rethrown.
                File.WriteAllText(filePath, xamlText.ToString());
            }
            catch (Exception)
            {
            }
        }
    }
}
