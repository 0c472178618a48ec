/*
 * A plain stand-in for BepInEx, the mod loader, which no registry here serves: its two plugin
 * attributes, BaseUnityPlugin with its Config, and a ConfigFile that really reads and writes
 * "[Section]" and "Key = Value" lines. Loading plugins is the host's part (see example/).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>
        /// BepInEx/config/GUID.cfg under the working directory, which stands for the game's folder.
        /// </summary>
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new ConfigFile(Path.Combine("BepInEx", "config", guid + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; }

        internal ConfigEntry(T value)
        {
            Value = value;
        }
    }

    public class ConfigFile
    {
        private readonly string path;
        // Section and key, in the order that they were read or bound, with the text of the value.
        private readonly List<(string section, string key, string value)> entries = new List<(string, string, string)>();

        /// <summary>
        /// Reads the file if it exists; lines that are neither a section nor a setting are skipped.
        /// </summary>
        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2).Trim();
                }
                else if (equals > 0 && !text.StartsWith("#"))
                {
                    entries.Add((section, text.Substring(0, equals).Trim(), text.Substring(equals + 1).Trim()));
                }
            }
        }

        /// <summary>
        /// Returns the stored value; a key not in the file is written with its default and the
        /// file saved. Values are strings, floats, enums by name and Vector2 as "x, y", in the
        /// invariant culture.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue)
        {
            var entry = entries.FirstOrDefault(e => e.section == section && e.key == key);
            if (entry.key == null)
            {
                entries.Add((section, key, Write(defaultValue)));
                Save();
                return new ConfigEntry<T>(defaultValue);
            }
            return new ConfigEntry<T>((T)Read(entry.value, typeof(T)));
        }

        private static string Write(object value)
        {
            return value is Vector2 vector
                ? string.Format(CultureInfo.InvariantCulture, "{0}, {1}", vector.x, vector.y)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object Read(string text, Type type)
        {
            if (type == typeof(Vector2))
            {
                float[] parts = text.Split(',').Select(part => float.Parse(part, CultureInfo.InvariantCulture)).ToArray();
                return new Vector2(parts[0], parts[1]);
            }
            return type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, entries.GroupBy(e => e.section).SelectMany(group =>
                new[] { $"[{group.Key}]" }.Concat(group.Select(e => $"{e.key} = {e.value}")).Append("")));
        }
    }
}
