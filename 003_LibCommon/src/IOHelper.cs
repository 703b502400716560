/*
 * Small file-system and environment helpers.
 */
using System;
using System.IO;

namespace Lib.Common
{
    public class IOHelper
    {
        /// <summary>
        /// Returns true only when the directory was created here; false means it already existed.
        /// </summary>
        public static bool CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
                return true;
            }
            return false;
        }

        public static string GetCurrentEvironmentDirectory()
        {
            return Environment.CurrentDirectory;
        }

        // the localpath is Z:\
        public static bool TryGetUserLocalPath(out string localPath)
        {
            // Always reports success with this fixed path; nothing is checked.
            localPath = @"Z:\";
            return true;
        }
    }
}
