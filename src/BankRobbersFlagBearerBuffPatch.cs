/*
 * Skips the original RemoveOnMountedUnit.Start for units whose blueprint matches the safe base
 * name, the safe entity name or the rider entity prefix, and lets it run for every other unit.
 */
using System;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

[HarmonyPatch(typeof(RemoveOnMountedUnit), "Start")]
internal static class BankRobbersFlagBearerBuffPatch {
	private const string BankRobbersSafeBaseName = "Safe_1 Prefabs_VB";
	private const string BankRobbersSafeEntityName = "UNIT_SECRET_SAFE_THROWER";
	private const string BankRobberRiderEntityPrefix = "UNIT_SUBUNITS_SAFERIDER";

	private static bool Prefix(RemoveOnMountedUnit __instance) {
		if (__instance == null) {
			return true;
		}

		Unit unit = __instance.GetComponentInParent<Unit>();
		if (unit == null || unit.unitBlueprint == null) {
			return true;
		}

		string unitBaseName = unit.unitBlueprint.UnitBase != null
			? unit.unitBlueprint.UnitBase.name
			: string.Empty;
		string entityName = unit.unitBlueprint.Entity != null
			? unit.unitBlueprint.Entity.Name
			: string.Empty;
		// Returning false makes Harmony skip the original Start. Comparisons are ordinal and
		// case-sensitive, and a missing UnitBase or Entity gives an empty name, which passes none
		// of the three tests.
		return !(string.Equals(unitBaseName, BankRobbersSafeBaseName, StringComparison.Ordinal)
			|| string.Equals(entityName, BankRobbersSafeEntityName, StringComparison.Ordinal)
			|| (!string.IsNullOrEmpty(entityName)
				&& entityName.StartsWith(BankRobberRiderEntityPrefix, StringComparison.Ordinal)));
	}
}
