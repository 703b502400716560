using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Layout;

namespace Lib.AppLog
{
    /// <summary>
    /// Writes through log4net, one rolling file per module under the Logs folder beside the program.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Messages from Info(string) go to Lib.log.
        /// </summary>
        private const string DefaultModule = "Lib";

        /// <summary>
        /// Based on the program's own folder, not the working directory, so the log path does not
        /// change with where the program is started from.
        /// </summary>
        private static readonly string LogRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

        /// <summary>
        /// Names of modules that already have an appender. HashSet is not thread-safe, so it is
        /// only touched under the lock in GetLog.
        /// </summary>
        private static readonly HashSet<string> ConfiguredModules = new HashSet<string>();

        public static void Error(string moduleName, string msg, Exception ex = null)
        {
            var log = GetLog(moduleName);
            if (log.IsErrorEnabled)
                log.Error(msg, ex);
        }

        public static void Info(string moduleName, string msg, Exception ex = null)
        {
            var log = GetLog(moduleName);
            if (log.IsInfoEnabled)
                log.Info(msg, ex);
        }

        public static void Info(string msg)
        {
            Info(DefaultModule, msg);
        }

        private static ILog GetLog(string moduleName)
        {
            lock (ConfiguredModules)
            {
                // Add is true only the first time a name is seen, so each module gets exactly one
                // appender. Later calls return the same logger.
                if (ConfiguredModules.Add(moduleName))
                {
                    // Size rolling with 10 backups of 5MB keeps at most 11 files, about 55MB, per
                    // module. MinimalLock opens the file only for each write.
                    var appender = new RollingFileAppender
                    {
                        Name = moduleName,
                        File = Path.Combine(LogRoot, moduleName + ".log"),
                        AppendToFile = true,
                        MaxSizeRollBackups = 10,
                        MaximumFileSize = "5MB",
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        StaticLogFileName = true,
                        Encoding = Encoding.UTF8,
                        LockingModel = new FileAppender.MinimalLock(),
                        Layout = new PatternLayout("%date [%-2thread][%-level]%message%newline%exception"),
                    };
                    // log4net applies an appender's properties only when ActivateOptions runs, so
                    // this must follow the initializer.
                    appender.ActivateOptions();
                    var logger = (log4net.Repository.Hierarchy.Logger)LogManager.GetLogger(typeof(Logger).Assembly, moduleName).Logger;
                    logger.AddAppender(appender);
                    // Keeps module messages out of appenders on parent loggers, so each line lands
                    // only in its module's file.
                    logger.Additivity = false;
                    // Marks the repository as configured even though no configuration file was
                    // loaded.
                    logger.Repository.Configured = true;
                }
                return LogManager.GetLogger(typeof(Logger).Assembly, moduleName);
            }
        }
    }
}
