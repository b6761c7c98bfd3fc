namespace BriteLio.Plugins
{
    using Extensions;

    /// <summary>
    /// Read-only view of the add-ons the host has loaded.
    /// </summary>
    public static class Plugins
    {
        /// <summary>
        /// Gets the plugin count, same as ExtensionCore.Plugins.Count;
        /// </summary>
        public static int PluginCount => ExtensionCore.Plugins.Count;

        /// <summary>
        /// Gets the modules count, same as ExtensionCore.PluginModuleCount;
        /// </summary>
        public static int ModulesCount => ExtensionCore.PluginModuleCount;

        /// <summary>
        /// Gets the plugins.
        /// </summary>
        public static string[] GetPlugins
        {
            // Builds a fresh array of names on each read, in load order. A loaded list that is
            // empty gives an empty array.
            get
            {
                string[] plugins = new string[ExtensionCore.Plugins.Count];

                for (int i = 0; i < ExtensionCore.Plugins.Count; i++)
                    plugins[i] = ExtensionCore.Plugins[i].Name;

                return plugins;
            }
        }

        /// <summary>
        /// Gets the directory where the plugins can be found at.
        /// </summary>
        public static string Directory => ExtensionCore.MainDirectory + ExtensionCore.PluginDirectory;
    }
}
