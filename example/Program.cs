// Stands in for the game and BepInEx: loads the bow plug-in and this one, then takes its arguments in order.
// A bare word (an arrow item's name) nocks that arrow; Key=value changes a setting as a settings editor does.
// At the end the plug-in is unloaded, as when the game quits, and the last arrow is nocked once more.
using System;
using System.Globalization;
using QuickMod.BowString;
using UnityEngine;
using WindstridesArrowTweaks;

var db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
var driver = new GameObject("Player").AddComponent<BowDrawDriver>();
var plugin = new GameObject("BepInEx").AddComponent<Plugin>();
GameObject last = null;

foreach (var arg in args)
{
    var setting = arg.Split('=');
    if (setting.Length == 1)
    {
        Nock(last = Projectile(arg));
        continue;
    }
    var section = setting[0] is "ParticleAmount" or "ParticleSize" or "GlowIntensity" ? "1 - Particles" : "2 - Arrow Scale";
    var entry = plugin.Config.Bind(section, setting[0], 1f);
    entry.Value = float.Parse(setting[1], CultureInfo.InvariantCulture);
    Console.WriteLine($"{setting[0]} = {entry.Value}; nocked arrow {(driver.arrow ? "kept" : "cleared")}");
}

UnityEngine.Object.Destroy(plugin);
Console.WriteLine("Plug-in unloaded");
if (last) Nock(last);

// The game's ammo item of that name, added to ObjectDB the first time, and its projectile.
GameObject Projectile(string item)
{
    var known = db.m_items.Find(i => i.name == item);
    if (known) return known.GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.m_attackProjectile;

    var projectile = new GameObject(item + "_projectile");
    var fx = new GameObject("fx");
    fx.transform.SetParent(projectile.transform);
    var particles = fx.AddComponent<ParticleSystem>();
    var main = particles.main;
    main.maxParticles = 40;
    main.startSizeMultiplier = 0.4f;
    var emission = particles.emission;
    emission.rateOverTimeMultiplier = 30f;
    emission.rateOverDistanceMultiplier = 6f;
    fx.AddComponent<ParticleSystemRenderer>();
    fx.AddComponent<Light>().intensity = 1.5f;

    var ammo = new GameObject(item).AddComponent<ItemDrop>();
    ammo.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Ammo;
    ammo.m_itemData.m_shared.m_attack.m_attackProjectile = projectile;
    db.m_items.Add(ammo.gameObject);
    return projectile;
}

void Nock(GameObject projectile)
{
    driver.BuildArrow(projectile);
    var model = driver.arrow.transform.GetChild(0);
    Console.WriteLine($"{projectile.name}: model scale {model.localScale}, arrowBack {driver.arrowBack}");
    foreach (var particles in model.GetComponentsInChildren<ParticleSystem>(true))
    {
        var main = particles.main;
        var emission = particles.emission;
        Console.WriteLine($"  particles: emission {OnOff(emission.enabled)}, renderer {OnOff(particles.GetComponent<ParticleSystemRenderer>().enabled)}, "
            + $"rates {emission.rateOverTimeMultiplier}/s {emission.rateOverDistanceMultiplier}/m, max {main.maxParticles}, "
            + $"start size {main.startSizeMultiplier}, scaling {main.scalingMode}");
    }
    foreach (var light in model.GetComponentsInChildren<Light>(true))
        Console.WriteLine($"  light: {OnOff(light.enabled)}, intensity {light.intensity}");
}

static string OnOff(bool on) => on ? "on" : "off";
