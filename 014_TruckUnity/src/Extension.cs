/*
 * Static extension helpers for XML and JSON conversion between strings, files and objects, a
 * remote desktop launcher, version and IP string formatting, WPF dispatcher shortcuts, and zip
 * packing and unpacking. The serialization helpers build a new XmlSerializer or call JsonConvert
 * on each use and keep no state. The zip helpers log through Logger under the TruckManager log and
 * report failure as false instead of throwing. RecursiveUnZipFile builds on UnZipFile to unpack
 * nested archives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Threading;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Truck.Unity
{
    public static class Extension
    {
        #region Xml

        /// <summary>
        /// convert xml string to object 
        /// </summary>
        public static TObject ToObjectFromXmlInTM<TObject>(this string str)
          where TObject : class
        {
            // The string is encoded as UTF-8 bytes so the serializer can read it as a stream; the
            // 'as' cast yields null rather than throwing if the result is not a TObject.
            using (var mrs = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                var xmlSerializer = new XmlSerializer(typeof(TObject));
                return xmlSerializer.Deserialize(mrs) as TObject;
            }
        }

        /// <summary>
        /// opreate xml file and get object
        /// </summary>
        public static TObject ToObjectFromXmlFileInTM<TObject>(this string filePath)
          where TObject : class
        {
            using (var stream = new StreamReader(filePath, Encoding.UTF8))
            {
                var xmlSerializer = new XmlSerializer(typeof(TObject));
                return xmlSerializer.Deserialize(stream) as TObject;
            }
        }

        /// <summary>
        /// convert xml string to struct object 
        /// </summary>
        public static TObject ToObjectAsStructFromXmlInTM<TObject>(this string str)
          where TObject : struct
        {
            using (var mrs = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                var xmlSerializer = new XmlSerializer(typeof(TObject));
                // A direct cast is used because the 'as' operator cannot target a struct type
                // parameter.
                return (TObject)xmlSerializer.Deserialize(mrs);
            }
        }

        /// <summary>
        /// convert object to xml string 
        /// </summary>
        public static string ToXmlInTM<TObject>(this TObject obj)
        {
            using (var mse = new MemoryStream())
            {
                var xmlSerializerNamespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the serializer from
                // writing the default xsi and xsd namespace declarations on the root element.
                xmlSerializerNamespaces.Add(string.Empty, string.Empty);
                var xmlSerializer = new XmlSerializer(typeof(TObject));
                xmlSerializer.Serialize(mse, obj, xmlSerializerNamespaces);
                return Encoding.UTF8.GetString(mse.ToArray());
            }
        }

        /// <summary>
        /// Writes the same namespace-free XML as ToXmlInTM to filePath as UTF-8, replacing any
        /// existing file.
        /// </summary>
        public static void ToXmlFileInTM<TObject>(this TObject obj, string filePath)
        {
            using (var stream = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                var xmlSerializerNamespaces = new XmlSerializerNamespaces();
                xmlSerializerNamespaces.Add(string.Empty, string.Empty);
                var xmlSerializer = new XmlSerializer(typeof(TObject));
                xmlSerializer.Serialize(stream, obj, xmlSerializerNamespaces);
            }
        }
        #endregion

        #region Json

        /// <summary>
        /// convert json string to object 
        /// </summary>
        public static TObject ToObjectInTM<TObject>(this string str)
        {
            return JsonConvert.DeserializeObject<TObject>(str);
        }

        /// <summary>
        /// convert json string to object 
        /// </summary>
        public static TObject ToObjectAsAnonymousInTM<TObject>(this string str, TObject obj)
        {
            // The obj argument serves only as a type template, typically an anonymous object such
            // as new { Id = 0 }, so callers can deserialize into a type they cannot name.
            return JsonConvert.DeserializeAnonymousType(str, obj);
        }

        /// <summary>
        /// convert object to json string 
        /// </summary>
        public static string ToJsonInTM<TObject>(this TObject obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// save json file
        /// </summary>
        public static void SaveJsonToFileInTM<TObject>(this TObject obj, string dirPath, string fileName)
        {
            // Serialization runs on the caller's thread, so the file reflects the object as it was
            // at the call. Folder creation and the write then run on a thread-pool task that is
            // not returned, so the method returns before the file is written and callers have
            // nothing to wait on.
            string json = JsonConvert.SerializeObject(obj);
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (Directory.Exists(dirPath) == false)
                {
                    Directory.CreateDirectory(dirPath);
                }
                File.WriteAllText(Path.Combine(dirPath, fileName), json);
            });
        }

        /// <summary>
        /// convert object to json striNG IN PASCAL STYLE, NOT camel style
        /// </summary>
        public static string ToJsonPascalTypeInTM<TObject>(this TObject obj)
        {
            // With default settings and no contract resolver, property names are written exactly
            // as declared, so PascalCase members stay PascalCase.
            return JsonConvert.SerializeObject(obj, Formatting.None);
        }
        #endregion

        #region network

        /// <summary>
        /// open remote desktop application
        /// </summary>
        public static bool MSTSC(string ip)
        {
            IPAddress address;
            // Only a parseable address starts the remote desktop client with /v; an empty or
            // malformed string returns false without launching anything.
            if (string.IsNullOrEmpty(ip) || !IPAddress.TryParse(ip, out address))
            {
                return false;
            }
            Process.Start(new ProcessStartInfo("mstsc.exe", $"/v {ip}")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            });
            return true;
        }
        #endregion

        public static string GetShortVersion(this string versionNum)
        {
            const char splitChar = '.';
            string[] vs = versionNum.Split(splitChar);
            if (vs.Length > 1)
            {
                return vs[0] + splitChar + vs[1];
            }
            return versionNum;
        }

        public static string ToStringIP(this string str)
        {
            if (string.IsNullOrEmpty(str)) { return str; }

            const char splitChar = '.';
            string[] temp = str.Split(splitChar);
            IPAddress result;
            // The part count is checked as well because TryParse also accepts shorter forms such
            // as "10.1".
            if (!IPAddress.TryParse(str, out result) || temp.Length != 4)
            {
                throw new Exception("Format error,it is not a ip: " + str);
            }
            for (int i = 0; i < temp.Count(); i++)
            {
                string s = temp[i];
                // Only one leading zero is removed from each part, and a lone "0" is kept: "007"
                // becomes "07" and "010" becomes "10".
                temp[i] = (s.StartsWith("0") && s.Length > 1) ? s.Remove(0, 1) : s;
            }
            return string.Format("{0}.{1}.{2}.{3}", temp[0], temp[1], temp[2], temp[3]);
        }
        public static string ToVersionNum(this Version version)
        {
            return string.Format("{0:00}.{1:00}.{2:00}", version.Major, version.Minor, version.Build);
        }

        public static void CheckBeginInvokeOnUI(this Dispatcher dispatcher, Action action)
        {
            // Queues the action at Background priority and returns at once, so it runs only after
            // the dispatcher has handled higher-priority work such as input and rendering.
            dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(action.Invoke));
        }

        public static void Invoke(this Dispatcher dispatcher, Action action)
        {
            // Dispatcher's own Invoke(Action) instance method takes precedence over this
            // extension, so this line calls it synchronously rather than recursing.
            dispatcher.Invoke(action);
        }

        public static bool ZipFile(this string sourceDirectory, string zipFileName)
        {
            try
            {
                // CreateFromDirectory throws if zipFileName already exists; that exception and any
                // other are logged and turned into false.
                System.IO.Compression.ZipFile.CreateFromDirectory(sourceDirectory, zipFileName);
            }
            catch (Exception ex)
            {
                Logger.Error(Logger.TruckManager, $"[{zipFileName},{sourceDirectory}]. zip files failed", ex);
                return false;
            }
            return true;
        }

        public static bool UnZipFile(this string zipFileName, string targetDirectory)
        {
            try
            {
                // Any exception, including one for an entry whose file already exists in
                // targetDirectory, is logged and returned as false.
                System.IO.Compression.ZipFile.ExtractToDirectory(zipFileName, targetDirectory);
            }
            catch (Exception ex)
            {
                Logger.Error(Logger.TruckManager, $"[{zipFileName},{targetDirectory}]. unzip files failed", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unpacks every zip at the top level of directory into that same directory and deletes
        /// each one. It then calls itself again so that archives which came out of other archives
        /// are unpacked on the next pass. The recursion ends with true when a pass finds no zip.
        /// </summary>
        public static bool RecursiveUnZipFile(string directory,out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                string[] zipFileNames = Directory.GetFiles(directory, "*.zip");
                if (zipFileNames.Length == 0)
                {
                    return true;
                }
                foreach (string fileName in zipFileNames)
                {
                    string zipFileName = Path.Combine(directory, fileName);
                    // The zip is deleted either way, so a failed archive does not stop later
                    // passes, and the failure is reported.
                    var unzipped = UnZipFile(zipFileName, directory);
                    File.Delete(zipFileName);
                    if (!unzipped)
                    {
                        errorMessage = $"[{zipFileName},{directory}]. unzip files failed";
                        // Stops at the first failed archive; archives handled earlier in the loop
                        // stay extracted and deleted.
                        return false;
                    }
                }
                return RecursiveUnZipFile(directory, out errorMessage);
            }
            catch (Exception ex)
            {
                // Errors from listing or deleting files land here and return false with the full
                // exception text.
                Logger.Error(Logger.TruckManager,$"[{directory}]. Recursive unzip failed.",ex);
                errorMessage = ex.ToString();
                return false;
            }
        }
    }
}
