/*
 * Keeps one configuration object per type in memory and stores each as indented JSON under
 * config/, in a file named after the type's namespace. Init must run for a type before Get or Save
 * can use it. Init either loads the file or writes a default one, Save replaces and writes one
 * entry, and SaveAll writes every entry. File errors are logged, not thrown.
 */
namespace BriteLio.Plugins
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Xml;

    public static class ConfigManager
    {
        public static void Init<T>()
        {
            if (!Directory.Exists("config/"))
                Directory.CreateDirectory("config/");

            T config;
            if (!File.Exists("config/" + typeof(T).Namespace + ".cfg"))
            {
                config = (T)Activator.CreateInstance(typeof(T));

                try
                {
                    File.WriteAllText("config/" + typeof(T).Namespace + ".cfg", Serialize(config));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
            else
                config = Deserialize<T>(File.ReadAllText("config/" + typeof(T).Namespace + ".cfg"));

            // Add throws if Init runs twice for the same type.
            confDict.Add(typeof(T), config);
        }

        public static T Get<T>()
        {
            // Throws KeyNotFoundException when Init<T> was not called first.
            return (T)confDict[typeof(T)];
        }

        public static void Save<T>(T config)
        {
            // Types that were never registered are ignored, so nothing is written for them.
            if (confDict.ContainsKey(typeof(T)))
            {
                confDict[typeof(T)] = config;

                try
                {
                    File.WriteAllText("config/" + typeof(T).Namespace + ".cfg", Serialize(config));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        public static void SaveAll()
        {
            for (int i = 0; i < confDict.Count; i++)
            {
                // Keys and Values of a dictionary that has not changed enumerate in matching
                // order, so index i pairs each type with its config.
                Type type = confDict.Keys.ElementAt(i);
                object config = confDict.Values.ElementAt(i);

                try
                {
                    File.WriteAllText("config/" + type.Namespace + ".cfg", Serialize(config));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        private static string Serialize<T>(T obj)
        {
            MemoryStream stream = new MemoryStream();

            using (XmlDictionaryWriter writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, true, true, "  "))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(obj.GetType());
                ser.WriteObject(writer, obj);
                writer.Flush();
            }

            // ToArray still works after the writer has closed the stream it owns.
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private static T Deserialize<T>(string json)
        {
            // Needs a parameterless constructor; the instance only supplies its runtime type to
            // the serializer.
            T obj = Activator.CreateInstance<T>();
            MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json));
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            obj = (T)serializer.ReadObject(ms);
            ms.Close();

            return obj;
        }

        /// <summary>
        /// Shared by all methods: maps each config type to its current instance.
        /// </summary>
        private static Dictionary<Type, object> confDict = new Dictionary<Type, object>();
    }
}
