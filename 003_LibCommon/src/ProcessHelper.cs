/*
 * Reports the current process's private memory in KB (bytes divided by 1024, truncated) and its
 * thread count.
 */
using System;
using System.Diagnostics;

namespace Lib.Common
{
    public static class ProcessHelper
    {
        public static string GetMemInfo()
        {
            //使用Process类
            var currProcess = Process.GetCurrentProcess();
            return string.Format("Mem: {0} KB, TC: {1} ", currProcess.PrivateMemorySize64 / 1024, currProcess.Threads.Count);
        }
    }
}
