// Stands in for the game and BepInEx. Arguments, in order: an arrow item's name nocks that arrow; Key=value
// sets a setting, as a settings editor does. Then the plug-in is unloaded, as at quitting, and the last
// arrow nocked again.
using System;
using System.Collections.Generic;
using System.Globalization;
using QuickMod.BowString;
using UnityEngine;
using WindstridesArrowTweaks;

// Creates the item database, a bow driver and the plug-in, in that order, then walks the
// arguments. A plain name builds its ammo item and projectile the first time and reuses them after
// that, then nocks the arrow and prints the model's scale, arrowBack and effect settings. A
// Key=value pair sets that setting and reports whether the driver's arrow survived the change.
// Destroying the plug-in at the end shows how nocking behaves without it.
var db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
var driver = new GameObject("Player").AddComponent<BowDrawDriver>();
var plugin = new GameObject("BepInEx").AddComponent<Plugin>();
var projectiles = new Dictionary<string, GameObject>();
GameObject last = null;

foreach (var arg in args)
{
    // Text with no '=' gives one part and nocks. Any '=' makes it a setting, and only the text
    // between the first and second '=' is parsed.
    var pair = arg.Split('=');
    if (pair.Length == 1)
    {
        // Caching keeps a repeated name from adding a second ammo item to ObjectDB.
        if (!projectiles.TryGetValue(arg, out last)) projectiles[arg] = last = Projectile(arg);
        Nock(last);
        continue;
    }
    // Only the three particle keys go to "1 - Particles". Every other key, such as AllArrows or an
    // item name, is an arrow scale.
    var section = pair[0] is "ParticleAmount" or "ParticleSize" or "GlowIntensity" ? "1 - Particles" : "2 - Arrow Scale";
    // Bind returns the entry the plug-in already bound, so the default 1f applies only to an
    // unbound key, which then also has no range.
    var entry = plugin.Config.Bind(section, pair[0], 1f);
    // The invariant culture makes "0.5" parse the same in every locale. Text that is not a number
    // throws here.
    entry.Value = float.Parse(pair[1], CultureInfo.InvariantCulture);
    Console.WriteLine($"{pair[0]} = {entry.Value}, nocked arrow {(driver.arrow ? "kept" : "cleared")}");
}

UnityEngine.Object.Destroy(plugin);
Console.WriteLine("Plug-in unloaded");
// If no name was given, last is still null and nothing is nocked again.
if (last) Nock(last);

// An ammo item, added to ObjectDB, whose projectile carries its effects on one child.
GameObject Projectile(string name)
{
    var projectile = new GameObject(name + "_projectile");
    var fx = new GameObject("fx");
    fx.transform.SetParent(projectile.transform);
    var particles = fx.AddComponent<ParticleSystem>();
    // The modules are views, so setting members on these local copies writes into the particle
    // system.
    var (main, emission) = (particles.main, particles.emission);
    (main.maxParticles, main.startSizeMultiplier) = (40, 0.4f);
    (emission.rateOverTimeMultiplier, emission.rateOverDistanceMultiplier) = (30f, 6f);
    fx.AddComponent<ParticleSystemRenderer>();
    fx.AddComponent<Light>().intensity = 1.5f;

    var item = new GameObject(name).AddComponent<ItemDrop>();
    item.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Ammo;
    item.m_itemData.m_shared.m_attack.m_attackProjectile = projectile;
    db.m_items.Add(item.gameObject);
    return projectile;
}

void Nock(GameObject projectile)
{
    driver.BuildArrow(projectile);
    var model = driver.arrow.transform.GetChild(0);
    Console.WriteLine($"{projectile.name}: model scale {model.localScale}, arrowBack {driver.arrowBack}");
    foreach (var p in model.GetComponentsInChildren<ParticleSystem>(true))
        Console.WriteLine($"  particles: emission {p.emission.enabled}, renderer {p.GetComponent<ParticleSystemRenderer>().enabled}, "
            + $"rates {p.emission.rateOverTimeMultiplier}/s {p.emission.rateOverDistanceMultiplier}/m, max {p.main.maxParticles}, "
            + $"start size {p.main.startSizeMultiplier}, scaling {p.main.scalingMode}");
    foreach (var light in model.GetComponentsInChildren<Light>(true))
        Console.WriteLine($"  light: enabled {light.enabled}, intensity {light.intensity}");
}
