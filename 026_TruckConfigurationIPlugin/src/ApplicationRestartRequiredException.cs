using System;
using System.Runtime.Serialization;

namespace Truck.Configuration.IPlugin
{
    /// <summary>
    /// Thrown by ApplyConfiguration(false) when the configuration can only be applied with a
    /// restart of the product; the host asks the user and calls ApplyConfiguration(true).
    /// </summary>
    [Serializable]
    public class ApplicationRestartRequiredException : Exception
    {
        /// <summary>
        /// Needed to carry the exception from the plugin process to the host.
        /// </summary>
        protected ApplicationRestartRequiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
