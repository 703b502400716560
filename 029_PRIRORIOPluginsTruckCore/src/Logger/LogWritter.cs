using System;
using System.Diagnostics;
using System.IO;

namespace PRIRORIO.Plugins.Truck.Core.Logger
{
    /// <summary>
    /// Kind of log file; each kind is written to its own file.
    /// </summary>
    public enum LogFileType
    {
        Common
    }

    /// <summary>
    /// The plug-in's log: one line per entry in BaseDirectory\Logs\PRIRORIO.Plugins.Truck.&lt;type&gt;.log.
    /// Logging never throws to the caller.
    /// </summary>
    public static class LogWritter
    {
        private static readonly object lockHelper = new object();
        private static LogFileType _fileType = LogFileType.Common;

        public static void Init(LogFileType fileType)
        {
            _fileType = fileType;
        }

        public static void Info(string format, params object[] args)
        {
            WriteLog(Format(format, args), TraceEventType.Information);
        }

        public static void Error(string format, params object[] args)
        {
            WriteLog(Format(format, args), TraceEventType.Error);
        }

        public static void WriteLog(Exception exception, string message, TraceEventType eventType)
        {
            WriteLog(message + " " + exception, eventType);
        }

        public static void WriteLog(string message, TraceEventType eventType)
        {
            try
            {
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, eventType, message, Environment.NewLine);
                lock (lockHelper)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, "PRIRORIO.Plugins.Truck." + _fileType + ".log"), line);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Without arguments the text is taken as it is, so braces in it need no escaping; a text
        /// with no place for its arguments gets them appended.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0) return format;
            try
            {
                var text = string.Format(format, args);
                return format.Contains("{0") ? text : text + " " + string.Join(" ", args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(" ", args);
            }
        }
    }
}
