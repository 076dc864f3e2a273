/*
 * Hooks the bow mod's arrow-building method through Harmony and, after each build, resizes the
 * nocked arrow's model and scales down its particle systems and lights using the plugin's
 * settings. Install resolves the driver type and its members by name through reflection. The
 * postfix reads the arrow from the driver instance, scales its first child, and then adjusts the
 * particles and lights under that child. RebuildNockedArrows reaches the same drivers through
 * their static collection when settings change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace WindstridesArrowTweaks;

/// <summary>
/// Adjusts the nocked arrow after Windstride's Bow Animations has built it: resizes its model and
/// thins out its particle effects (fire, frost, poison, etc.).
/// </summary>
internal static class NockedArrowPatch
{
    /// <summary>
    /// Looked up by full name at runtime, so if the type is renamed, every lookup in Install
    /// returns null.
    /// </summary>
    private const string DriverTypeName = "QuickMod.BowString.BowDrawDriver";
    /// <summary>
    /// Filled by Install and left null if the driver type or a member is absent, which the patch
    /// check and RebuildNockedArrows guard against.
    /// </summary>
    private static FieldInfo arrowField, arrowBackField, activeDriversField;
    private static MethodInfo clearArrowMethod;
    /// <summary>
    /// Caches only successful lookups, so a projectile with no matching ammo item is searched again
    /// on each build.
    /// </summary>
    private static readonly Dictionary<GameObject, string> AmmoByProjectile = new();

    internal static void Install(Harmony harmony)
    {
        var driverType = AccessTools.TypeByName(DriverTypeName);
        var buildArrow = driverType == null ? null : AccessTools.Method(driverType, "BuildArrow");
        arrowField = driverType == null ? null : AccessTools.Field(driverType, "arrow");
        arrowBackField = driverType == null ? null : AccessTools.Field(driverType, "arrowBack");
        activeDriversField = driverType == null ? null : AccessTools.Field(driverType, "ActiveDrivers");
        clearArrowMethod = driverType == null ? null : AccessTools.Method(driverType, "ClearArrow");

        // ActiveDrivers and ClearArrow are optional here; only the build method and both arrow
        // fields block the patch, because the postfix needs exactly those.
        if (buildArrow == null || arrowField == null || arrowBackField == null)
        {
            Plugin.Log.LogError("Could not find Windstride's Bow Animations nocked-arrow code; this version may be incompatible. Arrow tweaks are disabled.");
            return;
        }

        harmony.Patch(buildArrow,
            postfix: new HarmonyMethod(typeof(NockedArrowPatch), nameof(AfterBuildArrow)));
    }

    /// <summary>
    /// Calls ClearArrow with no arguments on each driver in the static ActiveDrivers collection,
    /// and does nothing if either member was not found.
    /// </summary>
    internal static void RebuildNockedArrows()
    {
        if (clearArrowMethod == null) return;
        if (activeDriversField?.GetValue(null) is not IEnumerable drivers) return;
        foreach (var driver in drivers)
        {
            // Unity's bool conversion skips drivers whose objects are already destroyed.
            if (driver is Object unityDriver && unityDriver)
                clearArrowMethod.Invoke(driver, null);
        }
    }

    // BowDrawDriver.BuildArrow postfix.
    private static void AfterBuildArrow(object __instance, GameObject prefab)
    {
        var arrow = arrowField.GetValue(__instance) as GameObject;
        // A missing arrow, or one with no children, leaves the driver untouched.
        if (!arrow || arrow.transform.childCount == 0) return;

        // The first child is treated as the visible model, so scaling it leaves the root's own
        // transform unchanged.
        var model = arrow.transform.GetChild(0);
        // The global and per-arrow values multiply, e.g. 1.5 × 2 = 3; at exactly 1 the model and
        // back offset stay as built.
        float scale = Plugin.GlobalScale.Value * Plugin.ScaleFor(AmmoName(prefab)).Value;
        if (!Mathf.Approximately(scale, 1f))
        {
            model.localScale = Vector3.one * scale;
            // Keep the arrow's back offset in proportion to the resized model.
            arrowBackField.SetValue(__instance, (Vector3)arrowBackField.GetValue(__instance) * scale);
        }

        // The model scale is passed on so particle systems can switch to hierarchy scaling when
        // the model was resized.
        ReduceParticles(model, scale);
        DimLights(model);
    }

    private static void ReduceParticles(Transform model, float modelScale)
    {
        float amount = Plugin.ParticleAmount.Value;
        float size = Plugin.ParticleSize.Value;

        foreach (var particle in model.GetComponentsInChildren<ParticleSystem>(true))
        {
            var main = particle.main;
            var emission = particle.emission;

            // An amount of 0 hides the system entirely instead of scaling its rates to zero.
            if (amount <= 0f)
            {
                emission.enabled = false; // ends any burst-driven effect too
                var ren = particle.GetComponent<ParticleSystemRenderer>();
                if (ren) ren.enabled = false;
                continue;
            }

            // Scale the particle system along with the enlarged model, so the system keeps its
            // ratio to the model the particle prefabs were authored for.
            if (!Mathf.Approximately(modelScale, 1f))
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;

            if (amount < 1f)
            {
                emission.rateOverTimeMultiplier *= amount;
                emission.rateOverDistanceMultiplier *= amount;
                // Rounded and floored at 1, e.g. 50 × 0.3 = 15, while 1 × 0.3 rounds to 0 and
                // becomes 1.
                main.maxParticles = Mathf.Max(1, Mathf.RoundToInt(main.maxParticles * amount));
            }
            if (size < 1f)
            {
                // A system with per-axis start sizes has each axis scaled separately instead of
                // the single multiplier.
                if (main.startSize3D)
                {
                    main.startSizeXMultiplier *= size;
                    main.startSizeYMultiplier *= size;
                    main.startSizeZMultiplier *= size;
                }
                else
                {
                    main.startSizeMultiplier *= size;
                }
            }
        }
    }

    private static void DimLights(Transform model)
    {
        float intensity = Plugin.GlowIntensity.Value;
        // Values of 1 or more skip the search, and the config range caps the value at 1.
        if (intensity >= 1f) return;

        foreach (var light in model.GetComponentsInChildren<Light>(true))
        {
            // At 0 the lights are disabled rather than left on at zero intensity.
            if (intensity <= 0f)
                light.enabled = false;
            else
                light.intensity *= intensity;
        }
    }

    // Best-effort name of the arrow item this projectile belongs to, for per-arrow scale settings.
    private static string AmmoName(GameObject projectile)
    {
        if (AmmoByProjectile.TryGetValue(projectile, out var cached)) return cached;

        string name = null;
        if (ObjectDB.instance)
        {
            // Matches by reference against each ammo item's attack projectile; if the item
            // database is not loaded or nothing matches, the projectile's own name is returned.
            foreach (var prefab in ObjectDB.instance.m_items)
            {
                var item = prefab ? prefab.GetComponent<ItemDrop>() : null;
                var shared = item ? item.m_itemData.m_shared : null;
                if (shared != null && shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo
                    && shared.m_attack != null && shared.m_attack.m_attackProjectile == projectile)
                {
                    name = prefab.name;
                    break;
                }
            }
        }
        if (name == null) return projectile.name;
        return AmmoByProjectile[projectile] = name;
    }
}
