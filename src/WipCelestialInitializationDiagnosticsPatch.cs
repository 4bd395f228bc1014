/*
 * Adds two hooks for units whose blueprint entity name is "UNIT_WIP_CELESTIAL". A postfix on
 * UnitAPI.Start logs, once per team, the team's layout count, whether the unit is a copy, whether
 * it has a GameObjectEntity component and how many colliders it has, and it changes nothing. A
 * prefix on the placement brush's RemoveUnitInternal lets the first removal of a celestial unit
 * run and marks the unit with an empty CelestialRemovalGuard component. Any later removal call for
 * that same object is skipped.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.AI;
using Landfall.TABS.GameMode;
using Landfall.TABS.UnitPlacement;
using UnityEngine;

[HarmonyPatch(typeof(UnitAPI), "Start")]
internal static class WipCelestialInitializationDiagnosticsPatch
{
    private static readonly FieldInfo UnitField = AccessTools.Field(typeof(UnitAPI), "m_unit");
    /// <summary>
    /// HashSet.Add returns false for a team already seen, which ends the postfix and prevents a
    /// repeat log. Entries stay for the whole process.
    /// </summary>
    private static readonly HashSet<Team> LoggedTeams = new HashSet<Team>();

    private static void Postfix(UnitAPI __instance)
    {
        Unit unit = UnitField != null ? UnitField.GetValue(__instance) as Unit : null;
        if (unit == null || unit.unitBlueprint == null || unit.unitBlueprint.Entity == null ||
            !string.Equals(unit.unitBlueprint.Entity.Name, "UNIT_WIP_CELESTIAL", System.StringComparison.OrdinalIgnoreCase) ||
            !LoggedTeams.Add(unit.Team))
        {
            return;
        }

        GameModeService gameMode = ServiceLocator.GetService<GameModeService>();
        // A value of -1 in the log means the game mode service, the current mode or its team
        // layouts were unavailable.
        int layoutCount = gameMode != null && gameMode.CurrentGameMode != null && gameMode.CurrentGameMode.TeamLayouts != null
            ? gameMode.CurrentGameMode.TeamLayouts.GetTeamLayout(unit.Team).Count
            : -1;
        Component entity = unit.GetComponent("GameObjectEntity");
        Collider[] colliders = unit.GetComponentsInChildren<Collider>(true);
        Debug.Log("[Totally Accurate Quality of Life] WIP celestial diagnostic: team=" + unit.Team +
            ", layoutCount=" + layoutCount + ", isUnitCopy=" + unit.isUnitCopy +
            ", GameObjectEntity=" + (entity != null) + ", colliders=" + colliders.Length +
            ". No celestial or projectile behavior was changed.");
    }
}

[HarmonyPatch(typeof(UnitPlacementBrush), "RemoveUnitInternal")]
internal static class WipCelestialRemovalGuardPatch
{
    private static bool Prefix(Unit unit)
    {
        if (unit == null || unit.unitBlueprint == null || unit.unitBlueprint.Entity == null ||
            !string.Equals(unit.unitBlueprint.Entity.Name, "UNIT_WIP_CELESTIAL", System.StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Returning false skips the original removal for a unit that already carries the marker.
        if (unit.GetComponent<CelestialRemovalGuard>() != null)
        {
            return false;
        }

        unit.gameObject.AddComponent<CelestialRemovalGuard>();
        return true;
    }
}

/// <summary>
/// An empty marker component: only its presence on a unit is checked.
/// </summary>
internal sealed class CelestialRemovalGuard : MonoBehaviour
{
}
