using System;
using System.Collections.Generic;

namespace Truck.Configuration.IPlugin
{
    /// <summary>
    /// The wizard's first-level A/V settings (FieldRate, Resolution, CodecIntra, Bitrate,
    /// NumberOfAudioTracks) as the host pushes them to a plugin through SetConfiguration.
    /// </summary>
    [Serializable]
    public class FirstLevelConfiguration
    {
        public FirstLevelConfiguration()
        {
            ParameterValues = new Dictionary<string, string>();
        }

        /// <summary>
        /// Parameter id to value; the plugin reads the settings from here.
        /// </summary>
        public Dictionary<string, string> ParameterValues { get; private set; }

        /// <summary>
        /// Setting a parameter again replaces its value.
        /// </summary>
        public void SetParameterValue(string parameterID, string parameterValue)
        {
            ParameterValues[parameterID] = parameterValue;
        }
    }
}
