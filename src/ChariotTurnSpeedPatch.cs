/*
 * A Harmony postfix on Unit.Start sets turnSpeed to a fixed 10.8 for any unit matched as a chariot
 * part. A unit matches by one of three hard-coded entity IDs or by a blueprint entity name
 * containing "Chariot" in any case. Only the first match is logged.
 */
using System;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

[HarmonyPatch(typeof(Unit), "Start")]
internal static class ChariotTurnSpeedPatch
{
    private const int ChariotEntityId = 115557157;
    private const int ChariotRiderEntityId = 2091056717;
    private const int ChariotHorseEntityId = 1619128563;
    private const float ChariotTurnSpeed = 10.8f;
    /// <summary>
    /// This flag is static, so the log fires once per process and not once per unit.
    /// </summary>
    private static bool _loggedAdjustment;

    private static void Postfix(Unit __instance)
    {
        if (__instance == null || __instance.unitBlueprint == null)
        {
            return;
        }

        int entityId = __instance.Entity.GUID.m_ID;
        string entityName = __instance.unitBlueprint.Entity != null ? __instance.unitBlueprint.Entity.Name : string.Empty;
        if (!IsChariotPart(entityId, entityName))
        {
            return;
        }

        __instance.turnSpeed = ChariotTurnSpeed;
        if (!_loggedAdjustment)
        {
            Debug.Log("[Totally Accurate Quality of Life] Matched Chariot component '" + entityName + "' (ID " + entityId + "); turn speed set to " + __instance.turnSpeed.ToString("0.##") + " (fixed value).");
            _loggedAdjustment = true;
        }
    }

    private static bool IsChariotPart(int entityId, string entityName)
    {
        if (entityId == ChariotEntityId || entityId == ChariotRiderEntityId || entityId == ChariotHorseEntityId)
        {
            return true;
        }

        // The match is ordinal and ignores case, so "chariot_rider" matches, while a null or empty
        // name never matches.
        return !string.IsNullOrEmpty(entityName) && entityName.IndexOf("Chariot", StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
