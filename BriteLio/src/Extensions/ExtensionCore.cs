namespace BriteLio.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using Plugins;

    /// <summary>
    /// Loads the add-ons from the plugin folder and closes them again.
    /// </summary>
    internal static class ExtensionCore
    {
        private static readonly List<object> instances = new List<object>();

        /// <summary>
        /// Gets the loaded add-ons, in load order.
        /// </summary>
        public static List<Type> Plugins { get; } = new List<Type>();

        /// <summary>
        /// Gets the number of add-on assembly files that held an add-on.
        /// </summary>
        public static int PluginModuleCount { get; private set; }

        /// <summary>
        /// Gets or sets the host's folder, with its trailing separator.
        /// </summary>
        public static string MainDirectory { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        /// <summary>
        /// Gets the plugin folder's name within the host's folder.
        /// </summary>
        public static string PluginDirectory => "plugins";

        /// <summary>
        /// Loads every assembly in the plugin folder, creating each public class that implements
        /// IPlugin or IExtension and calling its Load().
        /// </summary>
        public static void Load()
        {
            string directory = MainDirectory + PluginDirectory;

            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            string[] files = Directory.GetFiles(directory, "*.dll");
            Array.Sort(files, StringComparer.Ordinal);

            foreach (string file in files)
            {
                bool held = false;

                try
                {
                    foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                    {
                        if (!type.IsClass || type.IsAbstract || !(typeof(IPlugin).IsAssignableFrom(type) || typeof(IExtension).IsAssignableFrom(type)))
                            continue;

                        held = true;
                        try
                        {
                            object instance = Activator.CreateInstance(type);

                            if (instance is IPlugin)
                                ((IPlugin)instance).Load();
                            else
                                ((IExtension)instance).Load();

                            instances.Add(instance);
                            Plugins.Add(type);
                            BriteLio.Logger.Info("Loaded " + type.FullName + " from " + Path.GetFileName(file), MethodBase.GetCurrentMethod(), true);
                        }
                        catch (Exception ex)
                        {
                            BriteLio.Logger.Error(ex, MethodBase.GetCurrentMethod());
                        }
                    }
                }
                catch (Exception ex)
                {
                    BriteLio.Logger.Error(ex, MethodBase.GetCurrentMethod());
                }

                if (held)
                    PluginModuleCount++;
            }
        }

        /// <summary>
        /// Calls every loaded add-on's Close().
        /// </summary>
        public static void Close()
        {
            foreach (object instance in instances)
            {
                try
                {
                    if (instance is IPlugin)
                        ((IPlugin)instance).Close();
                    else
                        ((IExtension)instance).Close();
                }
                catch (Exception ex)
                {
                    BriteLio.Logger.Error(ex, MethodBase.GetCurrentMethod());
                }
            }
        }
    }
}
