using System.Drawing;

namespace Truck.IconHandler.Properties
{
    /// <summary>
    /// The icons built into the handler.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The icon shown when no icon file fits the selected file (a blank placeholder).
        /// </summary>
        internal static Icon TORBETOR_NEW_IN
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Truck.IconHandler.Resources.TORBETOR_NEW_IN.ico"))
                    return new Icon(stream);
            }
        }
    }
}
