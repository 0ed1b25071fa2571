// Stand-in for the mod loader (BepInEx), which these machines lack: only the members the plugin
// calls, written from how it calls them, and what the start needs to load it as the loader does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = new Version(version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // The loader reads the plugin's own attribute for its config file and its log's name.
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }

    public static class Paths
    {
        public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
        public string Location;
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Every loaded plugin by its GUID.</summary>
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A file of "[Section]" and "Key = value" lines, written whenever a value is set.</summary>
    public class ConfigFile
    {
        readonly string _path;
        readonly SortedDictionary<(string Section, string Key), string> _values = new SortedDictionary<(string, string), string>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (eq > 0) _values[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        /// <summary>
        /// Here Bind ignores the description and writes nothing; BepInEx saves the file on Bind,
        /// with each entry's description as a comment above it.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = !_values.TryGetValue((section, key), out string text) ? defaultValue
                : typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text)
                : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return new ConfigEntry<T>(this, section, key, value);
        }

        internal void Set(string section, string key, string text)
        {
            _values[(section, key)] = text;
            var sb = new StringBuilder();
            string current = null;
            foreach (var pair in _values)
            {
                if (pair.Key.Section != current) sb.Append('[').Append(current = pair.Key.Section).Append("]\n");
                sb.Append(pair.Key.Key).Append(" = ").Append(pair.Value).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString());
        }
    }

    public class ConfigEntry<T>
    {
        readonly ConfigFile _file;
        readonly string _section, _key;
        T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T value)
        {
            _file = file;
            _section = section;
            _key = key;
            _value = value;
        }

        public T Value
        {
            get => _value;
            // Saves on every set, even to the same value, whereas BepInEx saves only when the
            // value changes.
            set
            {
                _value = value;
                _file.Set(_section, _key, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes each line to the console, marked with its level and the plugin's name.</summary>
    public class ManualLogSource
    {
        readonly string _name;

        public ManualLogSource(string name) { _name = name; }

        public void LogInfo(object data) => Console.WriteLine("[Info   :" + _name + "] " + data);
        public void LogWarning(object data) => Console.WriteLine("[Warning:" + _name + "] " + data);
    }
}
