/*
 * A postfix on CanPlace that can only turn a true result into false. For a UNIT_WIP_MAMMOTH_TANK,
 * it overlaps the prefab's placement square at the requested position and rotation. It refuses
 * placement if any collider there belongs to another unit with that same entity name.
 */
using System;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

/// <summary>Blocks placing a UNIT_WIP_MAMMOTH_TANK where an existing one overlaps its placement square.</summary>
[HarmonyPatch(typeof(Landfall.TABS.UnitPlacement.BrushBehaviourBase), "CanPlace")]
internal static class WipMammothExistingUnitPlacementBlockPatch
{
    private static bool _loggedBlock;

    private static void Postfix(UnitBlueprint unitToSpawn, ref Vector3 position, Quaternion rotation, ref bool __result)
    {
        if (!__result ||
            unitToSpawn == null ||
            unitToSpawn.Entity == null ||
            !string.Equals(unitToSpawn.Entity.Name, "UNIT_WIP_MAMMOTH_TANK", StringComparison.OrdinalIgnoreCase) ||
            unitToSpawn.UnitBase == null)
        {
            return;
        }

        Unit candidateUnit = unitToSpawn.UnitBase.GetComponent<Unit>();
        if (candidateUnit == null)
            return;

        PlacementSquare square = candidateUnit.PlacementSquare;
        // The square's offset is rotated into world space. OverlapBox takes half extents, hence
        // Size * 0.5.
        Vector3 center = position + rotation * square.Offset;
        // Checks all layers and ignores trigger colliders.
        Collider[] overlaps = Physics.OverlapBox(center, square.Size * 0.5f, rotation, Physics.AllLayers, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < overlaps.Length; i++)
        {
            Collider overlap = overlaps[i];
            if (overlap == null)
                continue;

            Unit existingUnit = overlap.GetComponentInParent<Unit>();
            // The prefab's own Unit is skipped, as are colliders that have no Unit parent or no
            // blueprint.
            if (existingUnit == null || existingUnit == candidateUnit || existingUnit.unitBlueprint == null)
                continue;
            if (existingUnit.unitBlueprint.Entity == null ||
                !string.Equals(existingUnit.unitBlueprint.Entity.Name, "UNIT_WIP_MAMMOTH_TANK", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // The first match decides the result, and only the first block is ever logged.
            __result = false;
            if (!_loggedBlock)
            {
                Debug.Log("[Totally Accurate Quality of Life] Blocked overlapping UNIT_WIP_MAMMOTH_TANK placement at " + center + " due to existing placement collider '" + overlap.name + "'.");
                _loggedBlock = true;
            }
            return;
        }
    }
}
