/*
 * A postfix on BrushBehaviourBase.Place that handles units identified as Crows or Clams and not as
 * summons. It finds the lowest bottom among their enabled, non-trigger colliders. It then lifts
 * the placed unit so that bottom sits GroundClearance above pos.y. Identification uses the
 * blueprint name, the UnitBase name and the entity name.
 */
using System;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

/// <summary>
/// Keeps placed Crows and Clams on the ground. When their lowest solid collider ends up
/// below the placement point, the unit is lifted by a bounded correction. Summoned units
/// are left alone.
/// </summary>
[HarmonyPatch(typeof(Landfall.TABS.UnitPlacement.BrushBehaviourBase), nameof(Landfall.TABS.UnitPlacement.BrushBehaviourBase.Place))]
internal static class SubunitsGroundPlacementPatch
{
    /// <summary>
    /// In world units; this is also the smallest correction that gets applied.
    /// </summary>
    private const float GroundClearance = 0.015f;
    /// <summary>
    /// A correction above this is not applied at all, not even partially.
    /// </summary>
    private const float MaxCorrection = 1.5f;

    private static void Postfix(UnitBlueprint unit, Vector3 pos, Unit __result)
    {
        if (__result == null || !IsCrowOrClam(unit))
            return;

        // Passing true includes colliders on inactive children.
        Collider[] colliders = __result.GetComponentsInChildren<Collider>(true);
        float lowestY = float.PositiveInfinity;
        for (int i = 0; i < colliders.Length; i++)
        {
            Collider collider = colliders[i];
            if (collider == null || !collider.enabled || collider.isTrigger)
                continue;

            float minimumY = collider.bounds.min.y;
            if (minimumY < lowestY)
                lowestY = minimumY;
        }

        // lowestY is still infinite only when no collider qualified.
        if (float.IsInfinity(lowestY))
            return;

        // Example: pos.y 0 with a lowest bottom of -0.3 gives 0.315, which lies in (0.015, 1.5],
        // so the unit rises 0.315. A bottom exactly at 0 gives 0.015 and the unit is not moved.
        float correction = pos.y + GroundClearance - lowestY;
        if (correction > GroundClearance && correction <= MaxCorrection)
        {
            __result.transform.position += Vector3.up * correction;
        }
    }

    private static bool IsCrowOrClam(UnitBlueprint blueprint)
    {
        if (blueprint == null || blueprint.Entity == null)
            return false;

        string blueprintName = blueprint.name ?? string.Empty;
        string entityName = blueprint.Entity.Name ?? string.Empty;
        string unitName = blueprint.UnitBase != null ? blueprint.UnitBase.name : string.Empty;

        // Units with a spawner or a summon name are never treated as placed Crows/Clams.
        if ((blueprint.UnitBase != null && blueprint.UnitBase.GetComponentInChildren<UnitSpawner>(true) != null) ||
            ContainsName(blueprintName, "Summon") ||
            ContainsName(entityName, "SUMMON") ||
            ContainsName(unitName, "Summon"))
        {
            return false;
        }

        bool isCrow = string.Equals(blueprintName, "Crow", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(unitName, "Crow", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(entityName, "UNIT_SUBUNITS_CROW", StringComparison.OrdinalIgnoreCase);
        // Clam matches a substring of the UnitBase name, while Crow needs exact names everywhere.
        bool isClam = ContainsName(unitName, "Clam") ||
                      string.Equals(blueprintName, "Clam", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(entityName, "UNIT_SUBUNITS_CLAM", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(entityName, "UNIT_SUBUNITS_CLAMS", StringComparison.OrdinalIgnoreCase);

        return isCrow || isClam;
    }

    private static bool ContainsName(string value, string fragment)
    {
        return !string.IsNullOrEmpty(value) &&
            value.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
