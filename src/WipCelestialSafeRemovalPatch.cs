/*
 * A prefix on BrushBehaviourBase.Remove that handles UNIT_WIP_CELESTIAL units itself and returns
 * false, so the game's Remove never runs for them; other units pass through. It removes the unit's
 * runtime reference from the current game mode's team layouts and removes its entity from the
 * TeamSystem through reflection. It then destroys the spawned objects and the unit's GameObject,
 * and logs. TeamSystem failures only log a warning, and removal carries on.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Landfall.TABS;
using Landfall.TABS.UnitPlacement;

/// <summary>
/// Removes UNIT_WIP_CELESTIAL from its team layout and the TeamSystem, then destroys
/// its spawned objects and its GameObject instead of running the game's own removal.
/// </summary>
[HarmonyPatch(typeof(BrushBehaviourBase), nameof(BrushBehaviourBase.Remove))]
internal static class WipCelestialSafeRemovalPatch
{
    private static bool Prefix(BrushBehaviourBase __instance, Unit unit, Team team)
    {
        if (unit == null ||
            unit.unitBlueprint == null ||
            unit.unitBlueprint.Entity == null ||
            !string.Equals(unit.unitBlueprint.Entity.Name, "UNIT_WIP_CELESTIAL", StringComparison.OrdinalIgnoreCase))
            return true;

        // Every link in the chain is checked. If any link is null, only the layout step is
        // skipped.
        UnitPlacementBrush brush = __instance != null ? __instance.UnitPlacementBrush : null;
        if (unit.RuntimeReference != null &&
            brush != null &&
            brush.GameModeService != null &&
            brush.GameModeService.CurrentGameMode != null &&
            brush.GameModeService.CurrentGameMode.TeamLayouts != null)
        {
            brush.GameModeService.CurrentGameMode.TeamLayouts.RemoveUnitFromLayout(team, unit.RuntimeReference);
        }

        RemoveFromTeamSystem(unit, team);

        GameObject[] spawnedObjects = unit.spawnedObjects;
        if (spawnedObjects != null)
        {
            // Unity's Destroy defers actual destruction until the end of the frame, so the
            // GetComponent check in the log below still sees the unit's components.
            for (int i = spawnedObjects.Length - 1; i >= 0; i--)
            {
                if (spawnedObjects[i] != null)
                    UnityEngine.Object.Destroy(spawnedObjects[i]);
            }
        }

        if (unit.gameObject != null)
            UnityEngine.Object.Destroy(unit.gameObject);

        // A spawnedObjects count of -1 in this log means the array was null.
        Debug.Log("[Totally Accurate Quality of Life] Celestial safe removal completed: GameObjectEntity=" +
            (unit.GetComponent("GameObjectEntity") != null) + ", spawnedObjects=" +
            (spawnedObjects != null ? spawnedObjects.Length : -1) + ".");
        return false;
    }

    private static void RemoveFromTeamSystem(Unit unit, Team team)
    {
        try
        {
            // Both types are looked up by name; if either is absent, nothing is removed.
            Type worldType = AccessTools.TypeByName("Unity.Entities.World");
            Type teamSystemType = AccessTools.TypeByName("Landfall.TABS.AI.Systems.TeamSystem");
            if (worldType == null || teamSystemType == null)
                return;

            PropertyInfo activeProperty = AccessTools.Property(worldType, "Active");
            // Reads the static World.Active property; null means there is no active world.
            object world = activeProperty != null ? activeProperty.GetValue(null, null) : null;
            if (world == null)
                return;

            MethodInfo definition = null;
            // Takes the first parameterless generic GetExistingManager on World, closes it over
            // the TeamSystem type and invokes it on the active world.
            MethodInfo[] methods = worldType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < methods.Length; i++)
            {
                if (methods[i].Name == "GetExistingManager" &&
                    methods[i].IsGenericMethodDefinition &&
                    methods[i].GetParameters().Length == 0)
                {
                    definition = methods[i];
                    break;
                }
            }

            object teamSystem = definition != null ? definition.MakeGenericMethod(teamSystemType).Invoke(world, null) : null;
            MethodInfo removeEntity = AccessTools.Method(teamSystemType, "RemoveEntity");
            if (teamSystem == null || removeEntity == null)
                return;

            Component gameObjectEntity = unit.GetComponent("GameObjectEntity");
            if (gameObjectEntity == null)
                return;

            PropertyInfo entityProperty = AccessTools.Property(gameObjectEntity.GetType(), "Entity");
            if (entityProperty == null)
                return;

            object entity = entityProperty.GetValue(gameObjectEntity, null);
            // Passes entity, team and unit in that order; any invocation failure lands in the
            // catch below.
            removeEntity.Invoke(teamSystem, new object[] { entity, team, unit });
        }
        catch (Exception exception)
        {
            // Only the exception's type name is logged.
            Debug.LogWarning("[Totally Accurate Quality of Life] Celestial TeamSystem cleanup was skipped: " +
                exception.GetType().Name + ".");
        }
    }
}
