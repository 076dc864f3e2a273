/*
 * Tests the arrow-tweaks plug-in against the stubs through one shared item database, bow driver
 * and plug-in. Each test builds projectile prefabs, nocks them with Driver.BuildArrow, and reads
 * the copied model's first child for scale, particle and light values. xUnit makes and disposes an
 * instance per test, so Dispose resets the four shared settings to 1 while the static objects live
 * on. The unload test destroys the plug-in and then stores a fresh one, so later tests still have
 * it whatever order they run in.
 */
using System;
using QuickMod.BowString;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace WindstridesArrowTweaks.Tests;

// As in the game, one plug-in, with static state and global patches, serves all; the unload test reloads it.
public sealed class ArrowTweaksTests : IDisposable
{
    // As in the game: the item database and the bow plug-in, a hard dependency, come first.
    private static readonly ObjectDB Db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
    private static readonly BowDrawDriver Driver = new GameObject("Player").AddComponent<BowDrawDriver>();
    private static Plugin plugin;

    /// <summary>
    /// Static field initializers run first and in order, so the database and driver exist before
    /// Load adds the plug-in.
    /// </summary>
    static ArrowTweaksTests() => plugin = Load();

    /// <summary>
    /// AddComponent sends Awake at this call. BaseUnityPlugin gives each instance its own in-memory
    /// ConfigFile, so a reload starts with fresh settings.
    /// </summary>
    private static Plugin Load() => new GameObject("BepInEx").AddComponent<Plugin>();

    public void Dispose()
    {
        // Only a value that actually differs from 1 raises SettingChanged.
        foreach (var entry in new[] { Plugin.ParticleAmount, Plugin.ParticleSize, Plugin.GlowIntensity, Plugin.GlobalScale })
            entry.Value = 1f;
    }

    // A projectile prefab whose child carries its effects.
    private static GameObject Projectile(string name)
    {
        var projectile = new GameObject(name);
        var fx = new GameObject("fx");
        fx.transform.SetParent(projectile.transform);
        var particles = fx.AddComponent<ParticleSystem>();
        var (main, emission) = (particles.main, particles.emission);
        // Rate over time keeps the stub's default of 10. The asserts below scale these 10, 4 and
        // 5.
        main.maxParticles = 5;
        emission.rateOverDistanceMultiplier = 4f;
        fx.AddComponent<ParticleSystemRenderer>();
        fx.AddComponent<Light>().intensity = 2f;
        return projectile;
    }

    private static T Fx<T>(Transform model) => model.GetChild(0).GetComponent<T>();

    /// <summary>
    /// Child 0 of the nocked arrow is the copy of the prefab that BuildArrow made. The previous
    /// arrow is cleared first.
    /// </summary>
    private static Transform Nock(GameObject projectile)
    {
        Driver.BuildArrow(projectile);
        return Driver.arrow.transform.GetChild(0);
    }

    [Fact]
    public void LoadBindsTheSettingsAndPatchesBuildArrowUntilUnloaded()
    {
        // If the plug-in had not bound a key, Bind would create it here with default 0 and no
        // range, and the first assert would fail.
        foreach (var (section, key, min, max) in new[]
        {
            ("1 - Particles", "ParticleAmount", 0f, 1f), ("1 - Particles", "ParticleSize", 0f, 1f),
            ("1 - Particles", "GlowIntensity", 0f, 1f), ("2 - Arrow Scale", "AllArrows", 0.1f, 3f),
            ("2 - Arrow Scale", "ArrowWood", 0.1f, 3f), ("2 - Arrow Scale", "ArrowCharred", 0.1f, 3f),
        })
        {
            // Bound by the plug-in: its default stands, and its range clamps.
            var entry = plugin.Config.Bind(section, key, 0f);
            Assert.Equal(1f, entry.Value);
            entry.Value = -1f;
            Assert.Equal(min, entry.Value);
            entry.Value = 9f;
            Assert.Equal(max, entry.Value);
        }
        var bolt = Projectile("Bolt");
        // The loop leaves AllArrows clamped at 3, and Bolt's own scale is 1, so 3 × 1 = 3.
        Assert.Equal(Vector3.one * 3f, Nock(bolt).localScale);

        Object.Destroy(plugin);
        // After the unload, the model keeps the prefab's scale of 1.
        Assert.Equal(Vector3.one, Nock(bolt).localScale);
        plugin = Load();
    }

    [Fact]
    public void ModelAndArrowBackScaleByAllArrowsTimesTheArrowTypesScale()
    {
        var projectile = Projectile("bow_projectile_fire");
        var ammo = new GameObject("ArrowFire").AddComponent<ItemDrop>();
        ammo.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Ammo;
        ammo.m_itemData.m_shared.m_attack.m_attackProjectile = projectile;
        // The ammo item links the name ArrowFire to this projectile.
        Db.m_items.Add(ammo.gameObject);
        Plugin.GlobalScale.Value = 2f;
        Plugin.ScaleFor("ArrowFire").Value = 1.5f;
        // 2 × 1.5 = 3, and arrowBack (0, 0, -0.5) × 3 = (0, 0, -1.5).
        Assert.Equal(Vector3.one * 3f, Nock(projectile).localScale);
        Assert.Equal(new Vector3(0f, 0f, -1.5f), Driver.arrowBack);

        // No ammo item: the prefab's name, sanitised, keys an entry bound when first nocked.
        var bolt = Projectile("Bolt=[1]");
        Nock(bolt);
        // In "Bolt=[1]", each of '=', '[' and ']' becomes '_', which gives "Bolt__1_".
        var entry = plugin.Config.Bind("2 - Arrow Scale", "Bolt__1_", 0f);
        Assert.Equal(1f, entry.Value);
        entry.Value = 0.5f;
        // GlobalScale is still 2, so 2 × 0.5 = 1.
        Assert.Equal(Vector3.one, Nock(bolt).localScale);
    }

    [Fact]
    public void ParticlesAreThinnedShrunkAndScaledWithAResizedModel()
    {
        var projectile = Projectile("Bolt");
        Assert.Equal(ParticleSystemScalingMode.Local, Fx<ParticleSystem>(Nock(projectile)).main.scalingMode);

        (Plugin.ParticleAmount.Value, Plugin.ParticleSize.Value, Plugin.GlobalScale.Value) = (0.05f, 0.5f, 2f);
        var particles = Fx<ParticleSystem>(Nock(projectile));
        // 10 × 0.05 = 0.5 and 4 × 0.05 = 0.2. Max 5 × 0.05 = 0.25 rounds to 0 but is expected at
        // 1, and start size is 1 × 0.5.
        Assert.Equal((10f * 0.05f, 4f * 0.05f), (particles.emission.rateOverTimeMultiplier, particles.emission.rateOverDistanceMultiplier));
        Assert.Equal((1, 0.5f, ParticleSystemScalingMode.Hierarchy), (particles.main.maxParticles, particles.main.startSizeMultiplier, particles.main.scalingMode));

        // This is the prefab's own system, and the view writes straight into it, so the next copy
        // carries startSize3D and each axis becomes 1 × 0.5.
        var main = Fx<ParticleSystem>(projectile.transform).main;
        main.startSize3D = true;
        main = Fx<ParticleSystem>(Nock(projectile)).main;
        Assert.Equal((0.5f, 0.5f, 0.5f), (main.startSizeXMultiplier, main.startSizeYMultiplier, main.startSizeZMultiplier));

        Plugin.ParticleAmount.Value = 0f;
        var model = Nock(projectile);
        Assert.False(Fx<ParticleSystem>(model).emission.enabled || Fx<ParticleSystemRenderer>(model).enabled);
    }

    [Fact]
    public void GlowIntensityDimsLightsAndZeroTurnsThemOff()
    {
        var projectile = Projectile("Bolt");
        Plugin.GlowIntensity.Value = 0.5f;
        // 2 × 0.5 = 1.
        Assert.Equal(1f, Fx<Light>(Nock(projectile)).intensity);
        Plugin.GlowIntensity.Value = 0f;
        Assert.False(Fx<Light>(Nock(projectile)).enabled);
    }

    [Fact]
    public void ASettingChangeClearsTheArrowOfEveryLiveDriver()
    {
        var other = new GameObject("Other").AddComponent<BowDrawDriver>();
        var destroyed = new GameObject("Gone").AddComponent<BowDrawDriver>();
        foreach (var driver in new[] { Driver, other, destroyed })
            driver.BuildArrow(Projectile("Bolt"));
        // OnDestroy takes the driver out of ActiveDrivers but leaves its arrow, so the line below
        // re-lists it and it must be skipped.
        Object.Destroy(destroyed);
        BowDrawDriver.ActiveDrivers.Add(destroyed); // destroyed, but still listed

        // This raises SettingChanged because 0.5 differs from the 1 that Dispose left. Setting the
        // same value would return early.
        Plugin.ParticleSize.Value = 0.5f;
        Assert.Equal((null, null), (Driver.arrow, other.arrow));
        Assert.NotNull(destroyed.arrow);
    }
}
