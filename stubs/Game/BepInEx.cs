// Stand-in for the BepInEx plug-in framework: the plug-in attributes, BaseUnityPlugin, a console log and
// settings kept in memory. Several namespaces share this file, so they are block-scoped.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

        public string Name { get; }
    }

    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; } = new();
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string sourceName) => source = sourceName;

        public void LogError(object data) => Console.WriteLine($"[Error  :{source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), object> entries = new();

        public event EventHandler SettingChanged;

        // A second Bind of the same section and key returns the first entry, default and all.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!entries.TryGetValue((section, key), out var entry))
                entries[(section, key)] = entry = new ConfigEntry<T>(this, defaultValue, configDescription);
            return (ConfigEntry<T>)entry;
        }

        internal void OnSettingChanged(object entry) => SettingChanged?.Invoke(entry, EventArgs.Empty);
    }

    public sealed class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private readonly ConfigDescription description;
        private T value;

        internal ConfigEntry(ConfigFile file, T defaultValue, ConfigDescription description)
        {
            this.file = file;
            this.description = description;
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (description?.AcceptableValues is AcceptableValueRange<T> range) value = range.Clamp(value);
                if (Equals(this.value, value)) return;
                this.value = value;
                file.OnSettingChanged(this);
            }
        }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, object acceptableValues = null) => AcceptableValues = acceptableValues;

        internal object AcceptableValues { get; }
    }

    public sealed class AcceptableValueRange<T>
    {
        private readonly T min, max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        internal T Clamp(T value)
        {
            var order = Comparer<T>.Default;
            return order.Compare(value, min) < 0 ? min : order.Compare(value, max) > 0 ? max : value;
        }
    }
}

namespace HarmonyLib
{
    public static class HarmonyUnpatchSelf
    {
        // BepInEx's own Harmony build has UnpatchSelf; the served Lib.Harmony names it UnpatchAll(id).
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
