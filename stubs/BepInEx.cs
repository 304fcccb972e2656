// Stand-in for the BepInEx loader: the plug-in base class and attribute, the config file (for real: read when the
// plug-in binds, written by Save as [Section] and Key = Value lines) and the log source (to the console).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped here; BepInEx parses it and keeps it as the attribute's
        /// Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
        public string GUID { get; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        /// <summary>As the loader does: the config is BepInEx/config/&lt;GUID&gt;.cfg, the log source the plug-in's name.</summary>
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) _saved[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>A saved value wins over the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue)
        {
            // Binding the same section and key twice gives a second, separate entry here, where
            // BepInEx returns the first one; and unlike BepInEx, binding never saves the file,
            // even with SaveOnConfigSet on.
            var entry = new ConfigEntry<T>(this, _saved.TryGetValue((section, key), out var text) ? Parse<T>(text) : defaultValue);
            _entries.Add((section, key, () => entry.Value));
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, _entries.GroupBy(e => e.Section).SelectMany(g => g
                .Select(e => e.Key + " = " + Convert.ToString(e.Value(), CultureInfo.InvariantCulture))
                .Prepend("[" + g.Key + "]").Append("")));
        }

        private static T Parse<T>(string text) => typeof(T).IsEnum
            ? (T)Enum.Parse(typeof(T), text)
            : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);

        private readonly Dictionary<(string, string), string> _saved = new();
        private readonly List<(string Section, string Key, Func<object> Value)> _entries = new();
    }

    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(ConfigFile file, T value) { _file = file; _value = value; }

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                if (_file.SaveOnConfigSet) _file.Save();
            }
        }

        private readonly ConfigFile _file;
        private T _value;
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{SourceName}] {data}");
    }
}
