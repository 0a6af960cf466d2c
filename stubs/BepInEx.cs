// Stand-in for the BepInEx 5 mod loader: the plugin attribute, BaseUnityPlugin with its logger
// and config file, and the loader's part (Chainloader) that adds each plugin to a GameObject.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name, Version;

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid; Name = name; Version = version;
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            // under the game folder, the current directory
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }

    public static class Chainloader
    {
        // Each class with BepInPlugin in the assembly is added to the loader's object, kept across scene loads.
        public static void Load(Assembly plugins)
        {
            var go = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(go);
            // Types are added in GetTypes order, with no dependency sorting or duplicate-GUID
            // check, both of which BepInEx's chainloader does.
            foreach (var t in plugins.GetTypes().Where(t => t.IsDefined(typeof(BepInPlugin)) && t.IsSubclassOf(typeof(BaseUnityPlugin))))
                go.AddComponent(t);
        }
    }
}

namespace BepInEx.Configuration
{
    // Plain "[Section]" then "Key = Value" lines; read when an entry is bound, written with it and
    // again whenever a Value is set.
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<string, string> read = new Dictionary<string, string>();
        readonly List<(string section, string key, string description, Func<string> value)> entries = new List<(string, string, string, Func<string>)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (eq > 0 && !line.StartsWith("#")) read[section + "." + line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var e = new ConfigEntry<T>(this, defaultValue);
            if (read.TryGetValue(section + "." + key, out var s))
                e.v = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), s) : (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
            entries.Add((section, key, description, () => Text(e.Value)));
            Save();
            return e;
        }

        static string Text(object v) => v is bool b ? (b ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture);

        /// <summary>
        /// Only bound entries are written, each as a description line and a key line; BepInEx also
        /// writes type and default-value lines and keeps keys that nothing bound.
        /// </summary>
        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, entries.GroupBy(e => e.section).SelectMany(g =>
                g.SelectMany(e => new[] { "## " + e.description, e.key + " = " + e.value(), "" }).Prepend("[" + g.Key + "]")));
        }
    }

    public class ConfigEntry<T>
    {
        readonly ConfigFile file;
        internal T v;

        internal ConfigEntry(ConfigFile file, T v)
        {
            this.file = file;
            this.v = v;
        }

        public T Value
        {
            get => v;
            set { v = value; file.Save(); }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string source;

        public ManualLogSource(string source) => this.source = source;

        /// <summary>
        /// Writes straight to the console, where BepInEx hands the entry to its log listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info:{source}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{source}] {data}");
    }
}
