/*
 * Registers the plugin with BepInEx, binds the particle, glow and scale settings, and installs the
 * nocked-arrow patch. Per-arrow scale entries are created on demand through ScaleFor and cached by
 * sanitized key, with the listed arrow names bound up front. Any setting change calls back into
 * the patch class to clear the arrows on active drivers.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace WindstridesArrowTweaks;

/// <summary>
/// The hard dependency stops BepInEx from loading this plugin when the bow mod is absent.
/// </summary>
[BepInPlugin(Guid, Name, Version)]
[BepInDependency(WindstridesGuid, BepInDependency.DependencyFlags.HardDependency)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Guid = "example.windstridesarrowtweaks";
    public const string Name = "Windstrides Arrow Tweaks";
    public const string Version = "1.0.0";
    internal const string WindstridesGuid = "windstride.bowanimations";

    private const string ParticleSection = "1 - Particles";
    private const string ScaleSection = "2 - Arrow Scale";

    // Vanilla arrow items.
    private static readonly string[] VanillaArrows =
    {
        "ArrowWood", "ArrowFire", "ArrowFlint", "ArrowBronze", "ArrowIron", "ArrowSilver",
        "ArrowPoison", "ArrowObsidian", "ArrowFrost", "ArrowNeedle", "ArrowCarapace", "ArrowCharred",
    };

    // Config keys may not contain any of these characters.
    private static readonly Regex InvalidKeyChars = new(@"[=\n\t\\""\'\[\]]");
    /// <summary>
    /// Keyed by the sanitized config key, so names that differ only in invalid characters share one
    /// entry.
    /// </summary>
    private static readonly Dictionary<string, ConfigEntry<float>> ArrowScales = new();

    internal static ManualLogSource Log;
    internal static ConfigFile Cfg;
    internal static ConfigEntry<float> ParticleAmount, ParticleSize, GlowIntensity, GlobalScale;

    private Harmony harmony;

    /// <summary>
    /// Log and Cfg are assigned first because Install logs through Log and ScaleFor binds through
    /// Cfg.
    /// </summary>
    private void Awake()
    {
        Log = Logger;
        Cfg = Config;

        // The three particle settings are limited to 0–1, so they can only reduce effects, and 1
        // leaves them unchanged.
        ParticleAmount = Config.Bind(ParticleSection, "ParticleAmount", 1f, new ConfigDescription(
            "Fraction of particles emitted by the nocked arrow (fire, frost, poison, etc.). 1 = unchanged, 0 = no particles.",
            new AcceptableValueRange<float>(0f, 1f)));
        ParticleSize = Config.Bind(ParticleSection, "ParticleSize", 1f, new ConfigDescription(
            "Size multiplier for the nocked arrow's particles. 1 = unchanged.",
            new AcceptableValueRange<float>(0f, 1f)));
        GlowIntensity = Config.Bind(ParticleSection, "GlowIntensity", 1f, new ConfigDescription(
            "Brightness of the light emitted by glowing nocked arrows (e.g. fire arrows). 1 = unchanged, 0 = no light.",
            new AcceptableValueRange<float>(0f, 1f)));
        // The per-arrow range is also 0.1–3, so the combined model scale spans 0.01 to 9.
        GlobalScale = Config.Bind(ScaleSection, "AllArrows", 1f, new ConfigDescription(
            "Size multiplier applied to every nocked arrow model. Combined with the per-arrow value below.",
            new AcceptableValueRange<float>(0.1f, 3f)));
        foreach (var name in VanillaArrows)
            ScaleFor(name); // pre-create each settings entry so it's visible in the BepInEx config editor

        // Fires for every entry in this config file, including the particle settings, which also
        // clears the current arrows.
        Config.SettingChanged += (_, _) => NockedArrowPatch.RebuildNockedArrows();

        harmony = new Harmony(Guid);
        NockedArrowPatch.Install(harmony);
    }

    /// <summary>
    /// Removes only the patches registered under this plugin's Harmony id.
    /// </summary>
    private void OnDestroy() => harmony?.UnpatchSelf();

    internal static ConfigEntry<float> ScaleFor(string arrowName)
    {
        // Each invalid key character becomes an underscore, e.g. Arrow[X] becomes Arrow_X_, while
        // the description keeps the raw name.
        string key = InvalidKeyChars.Replace(arrowName, "_");
        // Binds once per key; later calls, including the postfix's per-build lookups, return the
        // cached entry.
        if (!ArrowScales.TryGetValue(key, out var entry))
        {
            entry = Cfg.Bind(ScaleSection, key, 1f, new ConfigDescription(
                $"Size multiplier for the nocked {arrowName} model.",
                new AcceptableValueRange<float>(0.1f, 3f)));
            ArrowScales[key] = entry;
        }
        return entry;
    }
}
