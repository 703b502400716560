/*
 * Writes log entries to per-module files through log4net. Each method asks LoggerChache for the
 * logger named by moduleName, which creates its file appender on first use, and writes only if
 * that level is enabled. The constants are the module names callers pass, and each one is also the
 * file name under the log root.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using log4net;

namespace Truck.Unity
{
    public static class Logger
    {
        public const string DisposeFile = "Dispose.log";
        public const string  TruckManager = "TruckManager.log";
        public const string Apply = "Apply.log";
        public const string CommunicateFile = "Communicate.log";
        public const string PluginFile = "PluginLib.log";
        public const string FTPFile = "FTPLib.log";
        public const string KeepAlive = "KeepAlive.log"; 
        public const string RefreshLib = "Refreshlib.log";
        public const string BusyTimeOut = "BusyTimeOut.log";
        public const string ErrorManageUnit = "ErrorManageUnit.log";
        public const string Associate = "Associate.log";

        /// <summary>
        /// Caller information attributes fill in file, line and member from the call site, so
        /// callers pass only moduleName, msg and optionally ex.
        /// </summary>
        public static void Critical(string moduleName, string msg, Exception ex = null,
            [CallerFilePath]string file = nameof(Logger), [CallerLineNumber] int lineNumber = 0, [CallerMemberName]string member = nameof(Critical))
        {
            var log = LoggerChache.Instance.CheckAppender(moduleName);
            if (log.IsFatalEnabled)
            {
                log.Fatal(string.Format("[{0}:line {1}|{2}()]--->{3}", Path.GetFileName(file), lineNumber, member, msg), ex);
            }
        }

        /// <summary>
        /// Follows the same steps as Critical at the Error level. Info, Warning and Debug below
        /// differ only in level, with Warning mapped to Warn.
        /// </summary>
        public static void Error(string moduleName, string msg, Exception ex = null,
            [CallerFilePath]string file = nameof(Logger), [CallerLineNumber] int lineNumber = 0, [CallerMemberName]string member = nameof(Error))
        {
            var log = LoggerChache.Instance.CheckAppender(moduleName);
            if (log.IsErrorEnabled)
            {
                log.Error(string.Format("[{0}:line {1}|{2}()]--->{3}", Path.GetFileName(file),lineNumber, member,  msg), ex);
            }
        }

        public static void Info(string moduleName, string msg,Exception ex = null,
            [CallerFilePath]string file = nameof(Logger), [CallerLineNumber] int lineNumber = 0, [CallerMemberName]string member = nameof(Info))
        {
            var log = LoggerChache.Instance.CheckAppender(moduleName);
            if (log.IsInfoEnabled)
            {
                log.Info(string.Format("[{0}:line {1}|{2}()]--->{3}", Path.GetFileName(file), lineNumber, member, msg), ex);
            }
        }

        public static void Warning(string moduleName, string msg, Exception ex = null,
            [CallerFilePath]string file = nameof(Logger), [CallerLineNumber] int lineNumber = 0, [CallerMemberName]string member = nameof(Warning))
        {
            var log = LoggerChache.Instance.CheckAppender(moduleName);
            if (log.IsWarnEnabled)
            {
                log.Warn(string.Format("[{0}:line {1}|{2}()]--->{3}", Path.GetFileName(file), lineNumber, member, msg), ex);
            }
        }
        public static void Debug(string moduleName, string msg, Exception ex = null,
            [CallerFilePath]string file = nameof(Logger), [CallerLineNumber] int lineNumber = 0, [CallerMemberName]string member = nameof(Debug))
        {
            var log = LoggerChache.Instance.CheckAppender(moduleName);
            if (log.IsDebugEnabled)
            {
                log.Debug(string.Format("[{0}:line {1}|{2}()]--->{3}", Path.GetFileName(file), lineNumber, member, msg), ex);
            }
        }
    }
}
