namespace Truck.Host
{
    /// <summary>
    /// A plugin assembly to load: its path and its name ("{type}_{version}").
    /// </summary>
    public class PluginCatalogEntry
    {
        public string AssemblyPath { get; set; }

        public string Name { get; set; }
    }
}
