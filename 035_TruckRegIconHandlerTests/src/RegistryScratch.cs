using System.Collections.Generic;
using System.Reflection;
using Microsoft.Win32;

namespace Truck.RegIconHandler.Tests
{
    /// <summary>
    /// Remembers the registry keys a test is about to create (the first missing key of each path)
    /// and deletes them again; runs an exe's Main.
    /// </summary>
    internal class RegistryScratch
    {
        private readonly List<KeyValuePair<RegistryKey, string>> _created = new List<KeyValuePair<RegistryKey, string>>();

        public void Expect(RegistryKey hive, string path)
        {
            var parts = path.Split('\\');
            for (int i = 1; i <= parts.Length; i++)
            {
                var prefix = string.Join("\\", parts, 0, i);
                using (var key = hive.OpenSubKey(prefix))
                {
                    if (key == null)
                    {
                        _created.Add(new KeyValuePair<RegistryKey, string>(hive, prefix));
                        return;
                    }
                }
            }
        }

        public void CleanUp()
        {
            foreach (var created in _created)
                created.Key.DeleteSubKeyTree(created.Value, false);
            _created.Clear();
        }

        public static void RunMain(string assemblyName, params string[] args)
        {
            Assembly.Load(assemblyName).EntryPoint.Invoke(null, new object[] { args });
        }
    }
}
