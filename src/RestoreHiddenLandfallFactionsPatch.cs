/*
 * Adds hidden built-in factions to the faction picker and makes the WIP faction and its units
 * resolvable. After the picker fills itself, every faction from the content database and every
 * loaded Faction asset is checked. The "Subunits" and "WIP" factions get a button if they have
 * none, and WIP is made displayable with its lock-secrets field set. A prefix on SpawnFaction
 * suppresses the "AddFaction" entry. Postfixes on the database's GetFaction and GetUnitBlueprint
 * fall back to the WIP faction asset when the ID matches. For this they use WipFactionUnitSupport,
 * which caches that faction, records its unit IDs and enlarges the placement squares of selected
 * WIP units.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.UI;

[HarmonyPatch(typeof(ExpandedFactionUI), "PopulateFactions")]
internal static class AddHiddenLandfallFactionsPatch
{
    /// <summary>
    /// This is null if the field does not exist, and the write in TryAddFaction is then skipped.
    /// </summary>
    private static readonly FieldInfo WipLockSecretsField = AccessTools.Field(typeof(Faction), "m_lockSecrets");
    private static bool _loggedPopulation;

    private static void Postfix(ExpandedFactionUI __instance)
    {
        if (__instance == null || __instance.LandfallFactionsGrid == null)
        {
            return;
        }

        // These counters only feed the one-time log below.
        int databaseFactionCount = 0;
        int foundRequestedCount = 0;
        int addedCount = 0;

        DM.ContentDatabase contentDatabase = DM.ContentDatabase.Instance();
        // If the database is missing, this pass is skipped, but the Resources scan below still
        // runs.
        IEnumerable<Faction> databaseFactions = contentDatabase != null ? contentDatabase.GetAllFactions() : null;
        if (databaseFactions != null)
        {
            foreach (Faction faction in databaseFactions)
            {
                databaseFactionCount++;
                if (TryAddFaction(__instance, faction, ref foundRequestedCount))
                {
                    addedCount++;
                }
            }
        }

        // This second pass covers every loaded Faction asset, including ones the database does not
        // list. A faction seen in both passes is counted twice in foundRequestedCount, but
        // IsAlreadyInGrid is checked before it can be spawned again.
        Faction[] allFactions = Resources.FindObjectsOfTypeAll<Faction>();
        for (int factionIndex = 0; factionIndex < allFactions.Length; factionIndex++)
        {
            if (TryAddFaction(__instance, allFactions[factionIndex], ref foundRequestedCount))
            {
                addedCount++;
            }
        }

        // Only the first population in a process is logged, so later reopenings of the picker stay
        // silent.
        if (!_loggedPopulation)
        {
            _loggedPopulation = true;
            Debug.Log("[Totally Accurate Quality of Life] Landfall faction selector check: database=" + databaseFactionCount +
                ", requestedFound=" + foundRequestedCount + ", added=" + addedCount + ".");
        }
    }

    /// <summary>
    /// Returns true only when a new button was spawned. A requested faction that is already shown
    /// still raises foundCount, but the method returns false.
    /// </summary>
    private static bool TryAddFaction(ExpandedFactionUI ui, Faction faction, ref int foundCount)
    {
        if (!IsRequestedFaction(faction))
        {
            return false;
        }

        foundCount++;
        // The WIP flags are set before the grid check, so they are applied again even when the
        // button already exists.
        if (IsWipFaction(faction))
        {
            faction.m_displayFaction = true;
            if (WipLockSecretsField != null)
            {
                WipLockSecretsField.SetValue(faction, true);
            }
        }

        if (IsAlreadyInGrid(ui.LandfallFactionsGrid, faction))
        {
            return false;
        }

        ui.LandfallFactionsGrid.SpawnFaction(faction, ui);
        Debug.Log("[Totally Accurate Quality of Life] Added Landfall faction '" + faction.name + "'.");
        return true;
    }

    private static bool IsRequestedFaction(Faction faction)
    {
        // A faction with IsCustom set never matches, even if its name matches a built-in one.
        if (faction == null || faction.IsCustom)
        {
            return false;
        }

        string unityName = faction.name;
        string entityName = faction.Entity != null ? faction.Entity.Name : string.Empty;
        // The test uses either the Unity object name or the entity name, ignoring case, and either
        // one is enough: a faction named "subunits" matches.
        return string.Equals(unityName, "Subunits", System.StringComparison.OrdinalIgnoreCase)
            || string.Equals(entityName, "FACTION_SUBUNITS", System.StringComparison.OrdinalIgnoreCase)
            || IsWipFaction(faction);
    }

    private static bool IsWipFaction(Faction faction)
    {
        if (faction == null)
        {
            return false;
        }

        string unityName = faction.name;
        string entityName = faction.Entity != null ? faction.Entity.Name : string.Empty;
        return string.Equals(unityName, "WIP", System.StringComparison.OrdinalIgnoreCase)
            || string.Equals(entityName, "FACTION_WIP", System.StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsAlreadyInGrid(ExpandedLandfallFactionsGrid grid, Faction faction)
    {
        // Inactive buttons are included, so a hidden button still blocks a duplicate. Factions are
        // compared by reference.
        ExpandedFactionButton[] buttons = grid.GetComponentsInChildren<ExpandedFactionButton>(true);
        for (int buttonIndex = 0; buttonIndex < buttons.Length; buttonIndex++)
        {
            if (buttons[buttonIndex] != null && buttons[buttonIndex].GetFaction() == faction)
            {
                return true;
            }
        }

        return false;
    }
}

[HarmonyPatch(typeof(ExpandedLandfallFactionsGrid), "SpawnFaction")]
internal static class HideAddLandfallFactionPatch
{
    /// <summary>
    /// Returning false with a null __result skips the original method, so callers of SpawnFaction
    /// get null for the add entry and no object is created.
    /// </summary>
    private static bool Prefix(Faction faction, ref GameObject __result)
    {
        if (!IsAddFaction(faction))
        {
            return true;
        }

        __result = null;
        return false;
    }

    private static bool IsAddFaction(Faction faction)
    {
        if (faction == null)
        {
            return false;
        }

        string unityName = faction.name;
        string entityName = faction.Entity != null ? faction.Entity.Name : string.Empty;
        return string.Equals(unityName, "AddFaction", System.StringComparison.OrdinalIgnoreCase)
            || string.Equals(entityName, "Add", System.StringComparison.OrdinalIgnoreCase);
    }
}

[HarmonyPatch(typeof(DM.ContentDatabase), "GetFaction")]
internal static class WipFactionDatabaseLookupPatch
{
    /// <summary>
    /// Runs after every GetFaction call. If the requested ID equals the WIP faction's entity GUID,
    /// the WIP asset replaces whatever the database returned, null included. Until a WIP faction is
    /// found, each call rescans the loaded assets.
    /// </summary>
    private static void Postfix(DatabaseID id, ref Faction __result)
    {
        Faction wipFaction = WipFactionUnitSupport.FindWipFaction();
        if (wipFaction == null || wipFaction.Entity == null || wipFaction.Entity.GUID != id)
        {
            return;
        }

        WipFactionUnitSupport.Configure(wipFaction);
        __result = wipFaction;
    }
}

/// <summary>
/// Holds state shared by the WIP patches, all of it static for the process. _cachedFaction is the
/// last configured WIP faction, WipUnitIds holds the entity GUIDs of its units, and
/// AdjustedPlacementUnits records the unit prefabs whose placement square was already handled.
/// </summary>
internal static class WipFactionUnitSupport
{
    private static readonly FieldInfo WipLockSecretsField = AccessTools.Field(typeof(Faction), "m_lockSecrets");
    private static readonly FieldInfo UnitPlacementSquareField = AccessTools.Field(typeof(Unit), "m_placementSquare");
    private static readonly FieldInfo PlacementSquareSizeField = AccessTools.Field(typeof(PlacementSquare), "m_size");

    private static readonly List<DatabaseID> WipUnitIds = new List<DatabaseID>();
    private static readonly HashSet<Unit> AdjustedPlacementUnits = new HashSet<Unit>();
    private static Faction _cachedFaction;
    private static bool _hasAudited;

    /// <summary>
    /// Returns the cached faction after running Configure on it again. Otherwise it scans all
    /// loaded Faction assets and configures and returns the first WIP match. If none is loaded, it
    /// returns null and caches nothing, so the next call scans again.
    /// </summary>
    internal static Faction FindWipFaction()
    {
        if (_cachedFaction != null)
        {
            Configure(_cachedFaction);
            return _cachedFaction;
        }

        Faction[] factions = Resources.FindObjectsOfTypeAll<Faction>();
        for (int factionIndex = 0; factionIndex < factions.Length; factionIndex++)
        {
            if (IsWipFaction(factions[factionIndex]))
            {
                Configure(factions[factionIndex]);
                return factions[factionIndex];
            }
        }

        return null;
    }

    internal static void Configure(Faction faction)
    {
        if (!IsWipFaction(faction))
        {
            return;
        }

        // The display and lock-secrets flags are set on every call, before the cache check.
        faction.m_displayFaction = true;
        if (WipLockSecretsField != null)
        {
            WipLockSecretsField.SetValue(faction, true);
        }

        // The roster is rebuilt only when a different faction instance is configured, so a repeat
        // call for the same faction stops here.
        if (_cachedFaction == faction)
        {
            return;
        }

        _cachedFaction = faction;
        // Clearing first keeps IDs from an earlier WIP instance out of the list.
        WipUnitIds.Clear();

        // A null Units array is treated as empty, so the audit then reports total=0.
        UnitBlueprint[] units = faction.Units ?? new UnitBlueprint[0];
        int unlockKeyCount = 0;
        int incompleteCount = 0;
        List<string> blockedNames = new List<string>();

        for (int unitIndex = 0; unitIndex < units.Length; unitIndex++)
        {
            UnitBlueprint unit = units[unitIndex];
            // A null blueprint counts as incomplete and is listed as missing, but it adds no ID.
            if (unit == null || unit.Entity == null)
            {
                incompleteCount++;
                blockedNames.Add("<missing blueprint>");
                continue;
            }

            // IDs are recorded for incomplete units too, so IsWipUnit and the blueprint fallback
            // still cover them.
            WipUnitIds.Add(unit.Entity.GUID);
            EnsurePlacementSquare(unit);
            LogWipAssetDetails(unit);

            if (!string.IsNullOrWhiteSpace(unit.Entity.UnlockKey))
            {
                unlockKeyCount++;
            }

            if (!IsComplete(unit))
            {
                incompleteCount++;
                blockedNames.Add(unit.Entity.Name);
            }
        }

        // The audit is logged once per process and reflects only the first faction configured.
        if (!_hasAudited)
        {
            _hasAudited = true;
            Debug.Log("[Totally Accurate Quality of Life] WIP roster audit: total=" + units.Length +
                ", unlockKeys=" + unlockKeyCount + ", incomplete=" + incompleteCount +
                (blockedNames.Count > 0 ? ", blocked=[" + string.Join(", ", blockedNames.ToArray()) + "]" : string.Empty) + ".");
        }
    }

    /// <summary>
    /// Calls FindWipFaction first so that the ID list is filled. IsCachedWipUnit skips that step
    /// and reads the list as it stands, which is empty before any Configure call.
    /// </summary>
    internal static bool IsWipUnit(DatabaseID unitId)
    {
        if (FindWipFaction() == null)
        {
            return false;
        }

        for (int unitIndex = 0; unitIndex < WipUnitIds.Count; unitIndex++)
        {
            if (WipUnitIds[unitIndex] == unitId)
            {
                return true;
            }
        }

        return false;
    }

    internal static bool IsCachedWipUnit(DatabaseID unitId)
    {
        for (int unitIndex = 0; unitIndex < WipUnitIds.Count; unitIndex++)
        {
            if (WipUnitIds[unitIndex] == unitId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Searches the faction's Units array directly and returns the first blueprint whose entity
    /// GUID matches, or null.
    /// </summary>
    internal static UnitBlueprint FindWipUnitBlueprint(DatabaseID unitId)
    {
        Faction wipFaction = FindWipFaction();
        if (wipFaction == null || wipFaction.Units == null)
        {
            return null;
        }

        for (int unitIndex = 0; unitIndex < wipFaction.Units.Length; unitIndex++)
        {
            UnitBlueprint unit = wipFaction.Units[unitIndex];
            if (unit != null && unit.Entity != null && unit.Entity.GUID == unitId)
            {
                return unit;
            }
        }

        return null;
    }

    internal static bool IsComplete(UnitBlueprint unit)
    {
        // A blueprint counts as complete when it reports no missing components and its UnitBase
        // prefab has a Unit component.
        return unit != null && !unit.HasMissingComponents && unit.UnitBase != null && unit.UnitBase.GetComponent<Unit>() != null;
    }

    /// <summary>
    /// Same name test as the picker's IsWipFaction, but this one also rejects custom factions
    /// itself.
    /// </summary>
    internal static bool IsWipFaction(Faction faction)
    {
        if (faction == null || faction.IsCustom)
        {
            return false;
        }

        string unityName = faction.name;
        string entityName = faction.Entity != null ? faction.Entity.Name : string.Empty;
        return string.Equals(unityName, "WIP", System.StringComparison.OrdinalIgnoreCase)
            || string.Equals(entityName, "FACTION_WIP", System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Acts only on the listed small-hitbox names and only once per Unit prefab. Each axis of the
    /// private placement size is raised to a floor of 1.2, 2 and 1.2: for example, (0.8, 2.5, 1.0)
    /// becomes (1.2, 2.5, 1.2), and larger values are kept.
    /// </summary>
    internal static void EnsurePlacementSquare(UnitBlueprint blueprint)
    {
        if (blueprint == null || blueprint.Entity == null || UnitPlacementSquareField == null || PlacementSquareSizeField == null ||
            !IsSmallHitboxWipUnit(blueprint.Entity.Name) || blueprint.UnitBase == null)
        {
            return;
        }

        Unit unit = blueprint.UnitBase.GetComponent<Unit>();
        // The check is per Unit instance, so blueprints that share one UnitBase adjust it only
        // once.
        if (unit == null || AdjustedPlacementUnits.Contains(unit))
        {
            return;
        }

        AdjustedPlacementUnits.Add(unit);
        object placementSquare = UnitPlacementSquareField.GetValue(unit);
        Vector3 size = (Vector3)PlacementSquareSizeField.GetValue(placementSquare);
        Vector3 adjustedSize = new Vector3(Mathf.Max(size.x, 1.2f), Mathf.Max(size.y, 2f), Mathf.Max(size.z, 1.2f));
        if (adjustedSize != size)
        {
            PlacementSquareSizeField.SetValue(placementSquare, adjustedSize);
            // Writing the square back to the unit also covers the case where it is a value type,
            // since SetValue would then have changed only the boxed copy.
            UnitPlacementSquareField.SetValue(unit, placementSquare);
        }

        // This line is logged even when no axis changed.
        Debug.Log("[Totally Accurate Quality of Life] WIP placement square for '" + blueprint.Entity.Name + "': " +
            size + " -> " + adjustedSize + ".");
    }

    /// <summary>
    /// Exact, case-insensitive matches only. Both spellings of the trojan chicken name are listed.
    /// </summary>
    internal static bool IsSmallHitboxWipUnit(string name)
    {
        return string.Equals(name, "UNIT_WIP_MINIGUN", System.StringComparison.OrdinalIgnoreCase) ||
            string.Equals(name, "UNIT_WIP_CENTAUR", System.StringComparison.OrdinalIgnoreCase) ||
            string.Equals(name, "UNIT_WIP_BEAR", System.StringComparison.OrdinalIgnoreCase) ||
            string.Equals(name, "UNIT_WIP_TROJAN_CHICKEN", System.StringComparison.OrdinalIgnoreCase) ||
            string.Equals(name, "UNIT_WIP_TROJANCHICKEN", System.StringComparison.OrdinalIgnoreCase) ||
            string.Equals(name, "UNIT_WIP_CATAPULT_GRAVEL", System.StringComparison.OrdinalIgnoreCase) ||
            string.Equals(name, "UNIT_WIP_MAMMOTH_TANK", System.StringComparison.OrdinalIgnoreCase) ||
            string.Equals(name, "UNIT_WIP_CELESTIAL", System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Builds one diagnostic line for three named WIP units only. It covers the missing-components
    /// flag, the base prefab, the movement count, the weapons, the mount, the riders, and the child
    /// objects with their rigidbody and joint counts. Nothing is modified.
    /// </summary>
    private static void LogWipAssetDetails(UnitBlueprint blueprint)
    {
        if (blueprint == null || blueprint.Entity == null || (
            !string.Equals(blueprint.Entity.Name, "UNIT_WIP_FIRE_ELEMENTALIST", System.StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(blueprint.Entity.Name, "UNIT_WIP_ROCK_ELEMENTALIST", System.StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(blueprint.Entity.Name, "UNIT_WIP_MAMMOTH_TANK", System.StringComparison.OrdinalIgnoreCase)))
        {
            return;
        }

        System.Text.StringBuilder assetDetails = new System.Text.StringBuilder();
        assetDetails.Append("[Totally Accurate Quality of Life] WIP asset diagnostic: ")
            .Append(blueprint.Entity.Name).Append(", missingComponents=")
            .Append(blueprint.HasMissingComponents).Append(", base=")
            .Append(blueprint.UnitBase != null ? blueprint.UnitBase.name : "<null>")
            .Append(", movement=");
        if (blueprint.MovementComponents == null)
        {
            assetDetails.Append("<null>");
        }
        else
        {
            assetDetails.Append("count=").Append(blueprint.MovementComponents.Count);
        }

        assetDetails.Append(", leftWeapon=").Append(blueprint.LeftWeapon != null ? blueprint.LeftWeapon.name : "<none>")
            .Append(", rightWeapon=").Append(blueprint.RightWeapon != null ? blueprint.RightWeapon.name : "<none>")
            .Append(", mount=").Append(blueprint.Mount != null && blueprint.Mount.Entity != null ? blueprint.Mount.Entity.Name : "<none>")
            .Append(", riders=");
        UnitBlueprint[] riders = blueprint.UnitRiders;
        if (riders == null || riders.Length == 0)
        {
            assetDetails.Append("<none>");
        }
        else
        {
            for (int riderIndex = 0; riderIndex < riders.Length; riderIndex++)
            {
                if (riderIndex > 0)
                {
                    // Riders are separated by '|', and null entries are shown as "<missing>".
                    assetDetails.Append('|');
                }

                assetDetails.Append(riders[riderIndex] != null && riders[riderIndex].Entity != null ? riders[riderIndex].Entity.Name : "<missing>");
            }
        }

        assetDetails.Append(", childObjects=");
        GameObject[] childSpawns = blueprint.objectsToSpawnAsChildren;
        if (childSpawns == null || childSpawns.Length == 0)
        {
            assetDetails.Append("<none>");
        }
        else
        {
            for (int childIndex = 0; childIndex < childSpawns.Length; childIndex++)
            {
                if (childIndex > 0)
                {
                    assetDetails.Append('|');
                }

                GameObject child = childSpawns[childIndex];
                if (child == null)
                {
                    assetDetails.Append("<missing>");
                }
                else
                {
                    Rigidbody[] rigidbodies = child.GetComponentsInChildren<Rigidbody>(true);
                    Joint[] joints = child.GetComponentsInChildren<Joint>(true);
                    assetDetails.Append(child.name).Append("[rb=")
                        .Append(rigidbodies.Length).Append(",joints=")
                        .Append(joints.Length).Append(']');
                }
            }
        }

        Debug.Log(assetDetails.ToString());
    }
}

[HarmonyPatch(typeof(DM.ContentDatabase), "GetUnitBlueprint")]
internal static class WipUnitDatabaseLookupPatch
{
    private static bool _loggedFallback;

    /// <summary>
    /// A non-null database result is kept, and it only gets the placement adjustment if its ID is
    /// already in the cached WIP list. A null result is replaced by the WIP faction blueprint with
    /// the same GUID, and this lookup can trigger the first scan for the WIP faction.
    /// </summary>
    private static void Postfix(DatabaseID id, ref UnitBlueprint __result)
    {
        bool wasCachedUnit = WipFactionUnitSupport.IsCachedWipUnit(id);
        if (__result != null)
        {
            if (wasCachedUnit)
            {
                WipFactionUnitSupport.EnsurePlacementSquare(__result);
            }

            return;
        }

        UnitBlueprint fallback = WipFactionUnitSupport.FindWipUnitBlueprint(id);
        if (fallback == null)
        {
            return;
        }

        WipFactionUnitSupport.EnsurePlacementSquare(fallback);
        __result = fallback;

        // Only the first fallback in a process is logged.
        if (!_loggedFallback)
        {
            _loggedFallback = true;
            Debug.Log("[Totally Accurate Quality of Life] Resolved WIP unit blueprint from the faction asset: '" +
                fallback.Entity.Name + "'.");
        }
    }
}
