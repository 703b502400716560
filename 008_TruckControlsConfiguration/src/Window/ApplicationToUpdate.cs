namespace Truck.Controls.Configuration.Window
{
    /// <summary>
    /// The application to update
    /// </summary>
    public enum ApplicationToUpdate
    {
        /// <summary>
        /// Tells the update check whether the main application or a plugin is being updated.
        /// </summary>
        TruckManager, 
        Plugin
    }
}
