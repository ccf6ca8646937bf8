/*
 * Plain stand-in for BepInEx 6 (IL2CPP): the plug-in attribute and base class, a config file that
 * really reads and writes its .cfg, and a console logger. The host sets Paths.ConfigPath and then
 * creates the plug-in and calls Load, as the chainloader does.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    public static class Paths
    {
        /// <summary>
        /// The setter is public here so the host can choose the folder; in BepInEx the loader sets
        /// this path itself.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        protected BasePlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>()!;
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public abstract void Load();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here neither saves the file nor checks acceptable values, unlike BepInEx,
        /// whose entries save on set by default.
        /// </summary>
        public T Value { get; set; }

        internal ConfigEntry(T value) => Value = value;
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string section, string key), string> stored = new();
        private readonly List<(string section, string key, string description, Func<string?> value)> bound = new();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.TrimStart()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.TrimEnd().EndsWith("]")) section = line.TrimEnd()[1..^1];
                else if (!line.StartsWith("#") && equals > 0)
                {
                    // One space after '=' belongs to the layout, the rest of the line to the value.
                    string value = line[(equals + 1)..];
                    stored[(section, line[..equals].Trim())] = value.StartsWith(" ") ? value[1..] : value;
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Binding the same section and key twice makes a second entry here and writes it twice
            // to the file; BepInEx returns the entry already bound.
            var entry = new ConfigEntry<T>(defaultValue);
            if (stored.TryGetValue((section, key), out string? text))
                entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text)!;
            bound.Add((section, key, description, () => System.Convert.ToString(entry.Value, CultureInfo.InvariantCulture)));
            Save();
            return entry;
        }

        private void Save()
        {
            var text = new StringBuilder();
            foreach (var section in bound.GroupBy(e => e.section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (var entry in section)
                    text.AppendLine("## " + entry.description).AppendLine($"{entry.key} = {entry.value()}").AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllText(path, text.ToString());
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
    }
}

namespace BepInEx.Core.Logging.Interpolation
{
    /// <summary>
    /// BepInEx keeps its interpolated-string log handlers here. The stand-in logger takes plain
    /// strings, so this one type only lets the namespace be imported.
    /// </summary>
    public static class InterpolationNamespace { }
}
