// Stand-in for the BepInEx plug-in framework, its settings kept in memory. Its namespaces share this file.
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
        /// <summary>
        /// GUID and Version are dropped here. The real attribute keeps both as properties.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

        public string Name { get; }
    }

    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency }

        /// <summary>
        /// Both arguments are ignored here. The real attribute keeps them, and BepInEx orders
        /// loading by them.
        /// </summary>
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
    public sealed class ManualLogSource(string sourceName)
    {
        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), object> entries = new();

        public event EventHandler SettingChanged;

        // A later Bind of the same key returns the first entry, default and all.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!entries.TryGetValue((section, key), out var entry))
                entries[(section, key)] = entry = new ConfigEntry<T>(this, defaultValue, configDescription?.AcceptableValues as AcceptableValueRange<T>);
            return (ConfigEntry<T>)entry;
        }

        internal void OnSettingChanged(object entry) => SettingChanged?.Invoke(entry, EventArgs.Empty);
    }

    public sealed class ConfigEntry<T>(ConfigFile file, T defaultValue, AcceptableValueRange<T> range)
    {
        private T value = defaultValue;

        public T Value
        {
            get => value;
            set
            {
                if (range != null) value = range.Clamp(value);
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

    public sealed class AcceptableValueRange<T>(T minValue, T maxValue)
    {
        internal T Clamp(T value)
        {
            var order = Comparer<T>.Default;
            return order.Compare(value, minValue) < 0 ? minValue : order.Compare(value, maxValue) > 0 ? maxValue : value;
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
