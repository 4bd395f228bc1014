/*
 * Three Harmony prefixes for WIP content. For factions that WipFactionUnitSupport.IsWipFaction
 * accepts, validation is replaced by Configure plus a true result, and the original method is
 * skipped. For WIP units, the lock arguments of PlacementUI.DrawFactionUnit and
 * UnitButton.SetUnlocked are rewritten from IsComplete and the current game mode.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using DM;
using Landfall.TABS;

[HarmonyPatch(typeof(Faction), nameof(Faction.ValidateFactionUnitPropsAndWeapons))]
internal static class WipFactionValidationPatch
{
    private static bool Prefix(Faction __instance, ref bool __result)
    {
        if (!WipFactionUnitSupport.IsWipFaction(__instance))
            return true;

        WipFactionUnitSupport.Configure(__instance);
        __result = true;
        return false;
    }
}

[HarmonyPatch(typeof(PlacementUI), "DrawFactionUnit")]
internal static class WipFactionDrawUnitAvailabilityPatch
{
    private static bool _loggedOverride;

    private static void Prefix(UnitBlueprint unit, ref bool secretUnlocked)
    {
        if (unit == null || unit.Entity == null || !WipFactionUnitSupport.IsWipUnit(unit.Entity.GUID))
            return;

        // Incomplete units are shown locked. Complete units are forced unlocked outside Arcade,
        // and in Arcade they keep the caller's value.
        bool complete = WipFactionUnitSupport.IsComplete(unit);
        if (!complete)
        {
            secretUnlocked = false;
        }
        else if (CampaignPlayerDataHolder.CurrentGameModeState != GameModeState.Arcade)
        {
            secretUnlocked = true;
        }

        if (!_loggedOverride)
        {
            _loggedOverride = true;
            Debug.Log("[Totally Accurate Quality of Life] WIP unit-row override matched '" + unit.Entity.Name + "': complete=" + complete + ", mode=" + CampaignPlayerDataHolder.CurrentGameModeState + ".");
        }
    }
}

[HarmonyPatch(typeof(UnitButton), "SetUnlocked")]
internal static class WipUnitAvailabilityPatch
{
    private static readonly FieldInfo UnitIdField = AccessTools.Field(typeof(UnitButton), "m_unitID");

    private static void Prefix(UnitButton __instance, ref bool unlocked, ref bool secretLocked)
    {
        if (__instance == null || UnitIdField == null)
            return;

        DatabaseID unitId = (DatabaseID)UnitIdField.GetValue(__instance);
        if (!WipFactionUnitSupport.IsWipUnit(unitId))
            return;

        UnitBlueprint blueprint = ContentDatabase.Instance().GetUnitBlueprint(unitId);
        bool complete = WipFactionUnitSupport.IsComplete(blueprint);

        secretLocked = false;
        // Incomplete gives false. Complete outside Arcade gives true. Complete in Arcade keeps the
        // incoming unlocked value.
        unlocked = complete && (CampaignPlayerDataHolder.CurrentGameModeState != GameModeState.Arcade || unlocked);
    }
}
