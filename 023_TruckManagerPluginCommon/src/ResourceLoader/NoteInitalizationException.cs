using System;

namespace TruckManagerPlugin.Common.ResourceLoader
{
    /// <summary>
    /// Used it before initalization
    /// </summary>
    public class NoteInitalizationException : Exception
    {
        /// <summary>
        /// Construction
        /// </summary>
        public NoteInitalizationException() : base("used it before initalization!") { }
    }
}
