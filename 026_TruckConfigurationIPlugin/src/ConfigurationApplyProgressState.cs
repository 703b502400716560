using System;

namespace Truck.Configuration.IPlugin
{
    /// <summary>
    /// One progress report of ApplyConfiguration: 0..100, or -1 when applying failed.
    /// </summary>
    [Serializable]
    public class ConfigurationApplyProgressState
    {
        public ConfigurationApplyProgressState(int percent, string message)
        {
            Percent = percent;
            Message = message;
        }

        public int Percent { get; private set; }

        public string Message { get; private set; }
    }
}
