using System;
using HarmonyLib;
using UnityEngine;
using Landfall.TABS;

/// <summary>
/// While a Pharaoh effect updates on a unit with an unusual rig, its per-stack force is
/// set to zero; the original value is restored after the update.
/// </summary>
[HarmonyPatch(typeof(DamageOverTimeEffect), "Update")]
internal static class PharaohEffectForceCompatibilityPatch
{
    /// <summary>
    /// Carried from Prefix to Postfix through Harmony's __state.
    /// </summary>
    private struct ForceState
    {
        internal bool Changed;
        internal float OriginalForce;
    }

    /// <summary>
    /// This applies only to effects whose name contains E_Pharaoh and whose parent Unit has an
    /// unusual rig. For those, forcePerStack is zero for the duration of this Update.
    /// </summary>
    private static void Prefix(DamageOverTimeEffect __instance, out ForceState __state)
    {
        __state = default(ForceState);
        if (__instance == null || __instance.name.IndexOf("E_Pharaoh", StringComparison.OrdinalIgnoreCase) < 0)
            return;

        Unit unit = __instance.GetComponentInParent<Unit>();
        if (!PharaohEffectCompatibility.HasUnusualRig(unit))
            return;

        __state.Changed = true;
        __state.OriginalForce = __instance.forcePerStack;
        __instance.forcePerStack = 0f;
    }

    private static void Postfix(DamageOverTimeEffect __instance, ForceState __state)
    {
        // The value is restored only when the prefix changed it.
        if (__state.Changed && __instance != null)
            __instance.forcePerStack = __state.OriginalForce;
    }
}
