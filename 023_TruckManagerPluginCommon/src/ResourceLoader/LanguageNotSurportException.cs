using System;

namespace TruckManagerPlugin.Common.ResourceLoader
{
    /// <summary>
    /// Language is not suported。
    /// </summary>
    public class LanguageNotSurportException : Exception
    {
        /// <summary>
        /// Construction
        /// </summary>
        public LanguageNotSurportException() : base("Language is not suported!") { }
    }
}
