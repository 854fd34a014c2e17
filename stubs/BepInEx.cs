// Stand-in for the BepInEx mod loader: the plug-in attribute, the plug-in base class, its logger
// and its config file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        }
        public string GUID { get; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            // BepInEx keeps this folder under the game's folder; here it is the working folder.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;
        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        public ConfigFile(string path)
        {
            this.path = path;
        }
        /// <summary>
        /// Reads the value from the file's "key = value" line under [section]; where the file lacks
        /// it, writes it there with the default value.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue)
        {
            var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            var sectionLine = lines.FindIndex(l => l.Trim() == $"[{section}]");
            for (var i = sectionLine + 1; sectionLine >= 0 && i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
            {
                var parts = lines[i].Split('=');
                if (parts.Length == 2 && parts[0].Trim() == key)
                {
                    return new ConfigEntry<T> { Value = (T)Convert.ChangeType(parts[1].Trim(), typeof(T)) };
                }
            }
            if (sectionLine < 0)
            {
                lines.Add($"[{section}]");
                sectionLine = lines.Count - 1;
            }
            lines.Insert(sectionLine + 1, $"{key} = {defaultValue}");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return new ConfigEntry<T> { Value = defaultValue };
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}
