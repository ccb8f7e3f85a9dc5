// Stand-in for the plug-in loader BepInEx 5 (BepInEx.dll), which can't be had here: the plug-in
// attribute and base class, its settings file and log, and the loader's part.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }

        public string Name { get; }

        public string Version { get; }
    }

    /// <summary>Made from the class's BepInPlugin: the log takes its name, the settings file its GUID.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Puts every BepInPlugin class of the assembly onto a new GameObject, so that its Awake runs.</summary>
        public static List<BaseUnityPlugin> Load(Assembly assembly)
        {
            return assembly.GetTypes()
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null)
                .Select(t => (BaseUnityPlugin)new GameObject(t.GetCustomAttribute<BepInPlugin>().GUID).AddComponent(t))
                .ToList();
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// The settings file under the working directory: `Key = Value` under `[Section]`, each with its
    /// description as `##` lines.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        internal readonly List<ConfigEntryBase> Entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = Path.GetFullPath(path);
            if (!File.Exists(_path))
            {
                return;
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && eq > 0)
                {
                    _saved[section + "/" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        /// <summary>Takes the value that the file holds, where it holds one, and saves the file.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(section, key, description) { Value = defaultValue };
            if (_saved.TryGetValue(section + "/" + key, out string text))
            {
                entry.Text = text;
            }
            Entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            StringBuilder file = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in Entries.GroupBy(e => e.Section))
            {
                file.Append('[').Append(section.Key).AppendLine("]");
                foreach (ConfigEntryBase entry in section)
                {
                    file.AppendLine();
                    foreach (string line in entry.Description.Split('\n'))
                    {
                        file.Append("## ").AppendLine(line);
                    }
                    file.Append(entry.Key).Append(" = ").AppendLine(entry.Text);
                }
                file.AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, file.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, string description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        public string Section { get; }

        public string Key { get; }

        public string Description { get; }

        /// <summary>The value as the file has it.</summary>
        internal abstract string Text { get; set; }
    }

    /// <summary>For bool, float and KeyboardShortcut.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(string section, string key, string description) : base(section, key, description)
        {
        }

        public T Value { get; set; }

        internal override string Text
        {
            get
            {
                string text = Convert.ToString(Value, CultureInfo.InvariantCulture);
                return Value is bool ? text.ToLowerInvariant() : text;
            }
            set
            {
                Value = typeof(T) == typeof(KeyboardShortcut)
                    ? (T)(object)KeyboardShortcut.Parse(value)
                    : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>Written as its key names joined by " + ", the main key first, and read back the same way.</summary>
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = modifiers;
        }

        public KeyCode MainKey { get; }

        /// <summary>The main key went down this frame and every modifier is held.</summary>
        public bool IsDown()
        {
            return Input.GetKeyDown(MainKey) && _modifiers.All(Input.GetKey);
        }

        public override string ToString()
        {
            return string.Join(" + ", new[] { MainKey }.Concat(_modifiers));
        }

        internal static KeyboardShortcut Parse(string text)
        {
            KeyCode[] keys = text.Split('+').Select(k => Enum.Parse<KeyCode>(k.Trim())).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints each message to standard output as `[Level  :Source] text`.</summary>
    public class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string sourceName)
        {
            _source = sourceName;
        }

        public void LogInfo(object data)
        {
            Write("Info", data);
        }

        public void LogWarning(object data)
        {
            Write("Warning", data);
        }

        public void LogError(object data)
        {
            Write("Error", data);
        }

        private void Write(string level, object data)
        {
            Console.WriteLine("[" + level.PadRight(7) + ":" + _source + "] " + data);
        }
    }
}
