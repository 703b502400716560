using Microsoft.Win32;

namespace Lib.Common
{
    /// <summary>
    /// Reads the values a program keeps under HKEY_LOCAL_MACHINE\SOFTWARE\&lt;program name&gt;.
    /// </summary>
    public static class RegisterHelper
    {
        /// <summary>
        /// 注册表中是否存在该值
        /// </summary>
        public static bool IsRegeditExit(string programName, string key)
        {
            using (var programKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + programName))
            {
                return programKey != null && programKey.GetValue(key) != null;
            }
        }

        /// <summary>
        /// 读取注册表中的值, null when it is absent.
        /// </summary>
        public static string GetRegistData(string programName, string key)
        {
            using (var programKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + programName))
            {
                return programKey == null ? null : programKey.GetValue(key) as string;
            }
        }
    }
}
