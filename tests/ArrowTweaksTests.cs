using System;
using QuickMod.BowString;
using UnityEngine;
using Xunit;

namespace WindstridesArrowTweaks.Tests;

// The plug-in keeps static state and patches globally, as it is loaded once in the game, so one plug-in
// serves every test of this class, and they run one at a time.
public sealed class ArrowTweaksTests : IDisposable
{
    // As in the game: the bow plug-in is loaded first, as a hard dependency, then BepInEx creates this one.
    private static readonly BowDrawDriver Driver = new GameObject("Player").AddComponent<BowDrawDriver>();
    private static Plugin plugin = Load();

    private static Plugin Load() => new GameObject("BepInEx").AddComponent<Plugin>();

    public void Dispose()
    {
        foreach (var entry in new[] { Plugin.ParticleAmount, Plugin.ParticleSize, Plugin.GlowIntensity, Plugin.GlobalScale })
            entry.Value = 1f;
    }

    private static GameObject Projectile(string name)
    {
        var projectile = new GameObject(name);
        var fx = new GameObject("fx");
        fx.transform.SetParent(projectile.transform);
        fx.AddComponent<ParticleSystem>();
        fx.AddComponent<ParticleSystemRenderer>();
        fx.AddComponent<Light>().intensity = 2f;
        return projectile;
    }

    private static Transform Nock(GameObject projectile)
    {
        Driver.BuildArrow(projectile);
        return Driver.arrow.transform.GetChild(0);
    }

    [Fact]
    public void LoadBindsTheSettingsAndPatchesBuildArrow()
    {
        var config = plugin.Config;
        foreach (var (entry, section, key, min, max) in new[]
        {
            (Plugin.ParticleAmount, "1 - Particles", "ParticleAmount", 0f, 1f),
            (Plugin.ParticleSize, "1 - Particles", "ParticleSize", 0f, 1f),
            (Plugin.GlowIntensity, "1 - Particles", "GlowIntensity", 0f, 1f),
            (Plugin.GlobalScale, "2 - Arrow Scale", "AllArrows", 0.1f, 3f),
            (Plugin.ScaleFor("ArrowWood"), "2 - Arrow Scale", "ArrowWood", 0.1f, 3f),
            (Plugin.ScaleFor("ArrowCharred"), "2 - Arrow Scale", "ArrowCharred", 0.1f, 3f),
        })
        {
            Assert.Same(entry, config.Bind(section, key, 0f));
            Assert.Equal(1f, entry.Value);
            entry.Value = -1f;
            Assert.Equal(min, entry.Value);
            entry.Value = 10f;
            Assert.Equal(max, entry.Value);
            entry.Value = 1f;
        }

        Plugin.GlobalScale.Value = 2f;
        Assert.Equal(Vector3.one * 2f, Nock(Projectile("Bolt")).localScale);
    }
}
