using System;

namespace Lib.AppLog
{
    /// <summary>
    /// A Logger bound to one module name; with enabled false it writes nothing.
    /// </summary>
    public class LogWraper
    {
        private readonly string _moduleName;
        private readonly bool _enabled;

        public LogWraper(string moduleName, bool enabled)
        {
            _moduleName = moduleName;
            _enabled = enabled;
        }

        public void Error(string msg, Exception ex = null)
        {
            if (_enabled)
                Logger.Error(_moduleName, msg, ex);
        }
    }
}
