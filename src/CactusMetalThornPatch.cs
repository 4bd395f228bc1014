/*
 * Tracks the current HealthHandler.TakeDamage call in a thread-static context so a
 * ConditionalEvent.OnUnitDamaged prefix can tell whether it fired from inside that call. The
 * TakeDamage prefix passes the previous context out through Harmony's __state. It then installs a
 * new one holding the target Unit and the damage argument. The finalizer puts the saved context
 * back even when TakeDamage throws, so nested calls unwind in order. The OnUnitDamaged prefix
 * skips the original only for a Move_cactus object on a Cactus unit that is the target of the
 * current negative-damage call. Each prefix logs at most once per sign of the damage value.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Landfall.TABS;

/// <summary>
/// Immutable record of one TakeDamage call: the unit whose HealthHandler is being hit, and the raw
/// first argument.
/// </summary>
internal sealed class CactusDamageContext
{
    internal readonly Unit Target;
    internal readonly float Damage;

    internal CactusDamageContext(Unit target, float damage)
    {
        Target = target;
        Damage = damage;
    }
}

internal static class CactusDamageContextTracker
{
    /// <summary>
    /// ThreadStatic gives each thread its own slot, and the slot starts as null on every thread,
    /// which means no TakeDamage call is in progress.
    /// </summary>
    [ThreadStatic]
    private static CactusDamageContext _current;

    internal static CactusDamageContext Current
    {
        get { return _current; }
        set { _current = value; }
    }

    /// <summary>
    /// Reads HealthHandler's private "unit" field by reflection and returns null when either the
    /// handler or the resolved field is null.
    /// </summary>
    internal static Unit GetTarget(HealthHandler handler)
    {
        if (handler == null || HealthHandlerUnitField == null)
            return null;

        return HealthHandlerUnitField.GetValue(handler) as Unit;
    }

    internal static bool IsCactus(Unit unit)
    {
        if (unit == null || unit.unitBlueprint == null || unit.unitBlueprint.Entity == null)
            return false;

        // This is a case-insensitive substring test, so any entity name containing "cactus" in any
        // case counts. A null anywhere in the blueprint chain gives false.
        string entityName = unit.unitBlueprint.Entity.Name;
        return !string.IsNullOrEmpty(entityName) &&
            entityName.IndexOf("Cactus", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Resolved once when the type is initialized; AccessTools.Field yields null if no such field
    /// exists, and GetTarget checks for that.
    /// </summary>
    private static readonly FieldInfo HealthHandlerUnitField = AccessTools.Field(typeof(HealthHandler), "unit");
}

// Records the target and damage value of each HealthHandler.TakeDamage call for the
// duration of that call, restoring the previous context afterwards.
[HarmonyPatch(typeof(HealthHandler), "TakeDamage")]
internal static class CactusHealingContextPatch
{
    /// <summary>
    /// One-shot flags, one per sign of the damage value; they are static and never reset.
    /// </summary>
    private static bool _loggedNegativeDamage;
    private static bool _loggedZeroDamage;
    private static bool _loggedPositiveDamage;

    /// <summary>
    /// __0 is TakeDamage's first argument, read as the damage amount. The old context is stored in
    /// __state before it is replaced, so the Finalizer can restore it.
    /// </summary>
    private static void Prefix(HealthHandler __instance, float __0, out CactusDamageContext __state)
    {
        __state = CactusDamageContextTracker.Current;
        Unit target = CactusDamageContextTracker.GetTarget(__instance);
        CactusDamageContextTracker.Current = new CactusDamageContext(target, __0);

        if (CactusDamageContextTracker.IsCactus(target) && ShouldLogDamage(__0))
        {
            Debug.Log("[Totally Accurate Quality of Life] Cactus TakeDamage: value=" + __0.ToString("0.####") + ", target=" + target.unitBlueprint.Entity.Name + ".");
        }
    }

    /// <summary>
    /// Returns true once for the first negative value, once for the first zero and once for the
    /// first positive value. NaN fails all three comparisons and is never logged.
    /// </summary>
    private static bool ShouldLogDamage(float damage)
    {
        if (damage < 0f && !_loggedNegativeDamage)
        {
            _loggedNegativeDamage = true;
            return true;
        }

        if (damage == 0f && !_loggedZeroDamage)
        {
            _loggedZeroDamage = true;
            return true;
        }

        if (damage > 0f && !_loggedPositiveDamage)
        {
            _loggedPositiveDamage = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Harmony runs this whether or not TakeDamage threw. Returning __exception unchanged lets any
    /// exception propagate as before.
    /// </summary>
    private static Exception Finalizer(Exception __exception, CactusDamageContext __state)
    {
        CactusDamageContextTracker.Current = __state;
        return __exception;
    }
}

[HarmonyPatch(typeof(ConditionalEvent), "OnUnitDamaged")]
internal static class CactusHealingThornPatch
{
    private static bool _loggedNegativeCallback;
    private static bool _loggedZeroCallback;
    private static bool _loggedPositiveCallback;

    // Suppresses the Cactus' Move_cactus damage callback only while that Cactus is inside
    // a HealthHandler.TakeDamage call with negative damage. Other callbacks run normally.
    private static bool Prefix(ConditionalEvent __instance)
    {
        if (__instance == null)
            return true;

        // The Unit is searched from the root of the event's hierarchy, so the event may sit
        // anywhere under the unit.
        Unit cactus = __instance.transform.root.GetComponentInChildren<Unit>();
        if (!CactusDamageContextTracker.IsCactus(cactus))
            return true;

        CactusDamageContext context = CactusDamageContextTracker.Current;
        // Reference comparison: the current TakeDamage target must be the very unit that owns this
        // event.
        bool sameTarget = context != null && context.Target == cactus;
        bool thornEventName = string.Equals(__instance.gameObject.name, "Move_cactus(Clone)", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(__instance.gameObject.name, "Move_cactus", StringComparison.OrdinalIgnoreCase);
        // For example, TakeDamage(-5) on this cactus reaching its Move_cactus(Clone) callback
        // gives true, and the callback is skipped. Damage of 5, or a callback on another object,
        // runs normally.
        bool negativeThornOperation = context != null && context.Damage < 0f && sameTarget && thornEventName;
        string contextDamage = context == null ? "none" : context.Damage.ToString("0.####");
        if (ShouldLogCallback(context))
        {
            Debug.Log("[Totally Accurate Quality of Life] Cactus thorn callback: component='" + __instance.gameObject.name + "', damageContext=" + contextDamage + ", sameTarget=" + sameTarget + ", target=" + cactus.unitBlueprint.Entity.Name + ", filtered=" + negativeThornOperation + ".");
        }
        return !negativeThornOperation;
    }

    /// <summary>
    /// Same scheme as ShouldLogDamage, but with separate flags, and it never logs when no
    /// TakeDamage call is in progress.
    /// </summary>
    private static bool ShouldLogCallback(CactusDamageContext context)
    {
        if (context == null)
            return false;
        if (context.Damage < 0f && !_loggedNegativeCallback)
        {
            _loggedNegativeCallback = true;
            return true;
        }
        if (context.Damage == 0f && !_loggedZeroCallback)
        {
            _loggedZeroCallback = true;
            return true;
        }
        if (context.Damage > 0f && !_loggedPositiveCallback)
        {
            _loggedPositiveCallback = true;
            return true;
        }
        return false;
    }
}
