/*
 * Checks DLLs, given as paths relative to the application base directory, against registry records
 * of their version and path, and launches RegDll.exe for any that differ. Run drops duplicate
 * paths, Reg checks each file and builds the command line, and CheckIsRegister compares the stored
 * values. A missing file stops the whole process after a message box.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;
using Lib.AppLog;
using System.Diagnostics;
using Lib.Common;

namespace Lib.Common
{
    public static class RegDllLauncher
    {
        /// <summary> 检测是否已经注册 </summary>
        /// <param name="filePath">注册的文件路径</param>
        /// <param name="fileVersionInfo">文件版本</param>
        private static bool CheckIsRegister(string programeName, string filePath, FileVersionInfo fileVersionInfo)
        {
            // Keys come from the file name without extension, e.g. C:\App\Foo.dll gives
            // "Foo-Version" and "Foo-RegPath" under programeName. Both must exist and equal the
            // current FileVersion and full path, otherwise the file needs registering.
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            string versionKey = fileName + "-Version";
            string regPathKey = fileName + "-RegPath";

            if (!RegisterHelper.IsRegeditExit(programeName, versionKey))
            {
                return false;
            }

            if (RegisterHelper.GetRegistData(programeName, versionKey) != fileVersionInfo.FileVersion)
            {
                return false;
            }

            if (!RegisterHelper.IsRegeditExit(programeName, regPathKey))
            {
                return false;
            }

            if (RegisterHelper.GetRegistData(programeName, regPathKey) != filePath)
            {
                return false;
            }

            return true;
        }

        private static bool Reg(string programName, bool silently, IEnumerable<string> regDllFilePaths)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            List<string> needReg = new List<string>();

            foreach (var regDllFilePath in regDllFilePaths)
            {
                // Each path is appended directly to the base directory, so it must be relative to
                // it.
                var fullPath = baseDirectory + regDllFilePath;
                if (!File.Exists(fullPath))
                {
                    MessageBox.Show(Path.GetFileName(fullPath) + " not exist.");
                    Environment.Exit(-1);
                }

                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(fullPath);
                if (!CheckIsRegister(programName, fullPath, fileVersionInfo))
                {
                    // The relative path is queued, not the full one, and RegDll.exe receives it as
                    // given.
                    needReg.Add(regDllFilePath);
                }
            }

            if (needReg.Count > 0)
            {
                string file = AppDomain.CurrentDomain.BaseDirectory + "RegDll.exe";
                
                var subArg = new StringBuilder();
                foreach (var item in needReg)
                {
                    subArg.Append(item + " ");
                }

                // Example: programName "App", silently true, queued "a.dll" and "b.dll" give
                // "App.exe 1 a.dll b.dll". Returns true once launched and false when nothing
                // needed registering.
                string arg = programName + ".exe " + (silently ? "1" : "0") + " " + subArg.ToString().TrimEnd();
                Logger.Info(string.Format("{0} {1}", file, arg));
                Cmd.RunFile(file, arg);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 启动注册
        /// </summary>
        public static bool Run(string programName, bool silently, params string[] regDllFilePaths)
        {
            List<string> list = new List<string>();
            foreach (string s in regDllFilePaths)
            {
                // Duplicates are removed by exact, case-sensitive match, keeping first-seen order.
                var find = list.Find(delegate(string regDllFilePath) { return regDllFilePath == s; });
                if (find == null)
                    list.Add(s);
            }
            return Reg(programName, silently, list);
        }
    }
}
