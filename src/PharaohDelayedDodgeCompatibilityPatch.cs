using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Landfall.TABS;

/// <summary>
/// For Pharaoh effect dodges on units with an unusual rig, skips the move when leg data is
/// missing and otherwise turns off the division of force by mass for that call.
/// </summary>
[HarmonyPatch]
internal static class PharaohDelayedDodgeCompatibilityPatch
{
    private struct ForceScaleState
    {
        internal bool Restore;
    }

    /// <summary>
    /// If this field is missing, every dodge runs unchanged.
    /// </summary>
    private static readonly FieldInfo DivideForceByMassField = AccessTools.Field(typeof(DodgeMove), "divideForceByMass");

    private static MethodBase TargetMethod()
    {
        // This targets the parameterless DoMove overload only.
        return AccessTools.Method(typeof(DodgeMove), "DoMove", Type.EmptyTypes);
    }

    private static bool Prefix(DodgeMove __instance, out ForceScaleState __state)
    {
        __state = default(ForceScaleState);
        if (!PharaohEffectCompatibility.IsPharaohEffect(__instance) || DivideForceByMassField == null)
            return true;

        Unit unit = __instance.GetComponentInParent<Unit>();
        if (!PharaohEffectCompatibility.HasUnusualRig(unit))
            return true;

        DataHandler dataHandler = unit.GetComponentInChildren<DataHandler>();
        // Missing leg data skips DoMove entirely. No state is set, so Postfix restores nothing.
        if (dataHandler == null || dataHandler.legLeft == null || dataHandler.legRight == null)
            return false;

        // Only a true value is flipped, and the flip is recorded. Postfix therefore sets back only
        // what this call changed.
        if ((bool)DivideForceByMassField.GetValue(__instance))
        {
            DivideForceByMassField.SetValue(__instance, false);
            __state.Restore = true;
        }
        return true;
    }

    private static void Postfix(DodgeMove __instance, ForceScaleState __state)
    {
        if (__state.Restore && __instance != null && DivideForceByMassField != null)
            DivideForceByMassField.SetValue(__instance, true);
    }
}
