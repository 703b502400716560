/*
 * Loads the assembly at the given full path and returns the version from its assembly name.
 */
using System.Reflection;
using System;

namespace Lib.Common
{
    public static class Reflection
    {
        public static Version GetVersionInfo(string fileFullPath)
        {
            Assembly MyAssembly = Assembly.LoadFile(fileFullPath);
            AssemblyName MyAssemblyName = MyAssembly.GetName();
            return MyAssemblyName.Version;
        }
    }
}
