/*
 * Creates and remembers one log4net file appender per module name, so each module writes to its
 * own size-limited file.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.IO;
using System.Text;

namespace Truck.Unity
{
    internal class LoggerChache
    {
        private const string LogRoot = @"C:\TORBETORLogs\Truck Manager";

        internal static LoggerChache Instance = new LoggerChache();

        private readonly SyncListTruck<string> _appenderList;

        private LoggerChache()
        {
            _appenderList = new SyncListTruck<string>();
        }

        internal ILog CheckAppender(string moduleName)
        {
            lock (_appenderList.SyncRoot)
            {
                // The name list and the lock together mean each module is configured only once,
                // even when the first calls for it come from several threads.
                if (!_appenderList.Contains(moduleName))
                {
                      // Files roll by size: at 5MB the file is rolled and up to 10 older copies
                      // are kept. The minimal lock opens the file only for each write.
                      var rollingFileAppender = new RollingFileAppender
                      {
                        Name = moduleName,
                        File = Path.Combine(LogRoot, moduleName),
                        AppendToFile = true,
                        MaxSizeRollBackups = 10,
                        MaximumFileSize = "5MB",
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        StaticLogFileName = true,
                        Encoding = Encoding.UTF8,
                        PreserveLogFileNameExtension = true,
                        LockingModel = new FileAppender.MinimalLock(),
                        Layout = new PatternLayout("%date [%-2thread][%-level]%message%newline"),
                      };
                    rollingFileAppender.ActivateOptions();
                    // BasicConfigurator also attaches the appender to the root logger; turning off
                    // Additivity below keeps this module's entries from also passing up to root.
                    BasicConfigurator.Configure(rollingFileAppender);
                    var logger = (log4net.Repository.Hierarchy.Logger)LogManager.GetLogger(moduleName).Logger;
                    logger.AddAppender(rollingFileAppender);
                    logger.Additivity = false;
                    _appenderList.Add(moduleName);
                }
                return LogManager.GetLogger(moduleName);
            }
        }
    }
}
