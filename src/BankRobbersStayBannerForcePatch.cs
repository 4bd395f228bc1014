/*
 * Decides, before each MovementHandler.BatchedFixedUpdate, whether the original movement step
 * runs. Ordinary units defer to BannerBearerMovementStopLogic, which clears input and force and
 * skips the step while any linked no-walk timer is active. Bank Robbers units, matched by base
 * name or entity name, have the dontMoveFor values of the unit, its riders, its holders and its
 * descendants logged once. For those units the step is skipped while any of these values is above
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

[HarmonyPatch(typeof(MovementHandler), "BatchedFixedUpdate")]
internal static class BankRobbersStayBannerForcePatch {
	/// <summary>
	/// Reflection handle for DataHandler's private dontMoveFor field; if it is not found, every
	/// read through GetNoWalkTime returns -1.
	/// </summary>
	private static readonly FieldInfo DontMoveForField =
		AccessTools.Field(typeof(DataHandler), "dontMoveFor");

	/// <summary>
	/// Holds unit instance IDs that have already been logged. Nothing here removes them, so each
	/// unit logs at most one match line and one suppression line. The own-timer path and
	/// LogSuppression share LoggedSuppressions, so only the first reason appears.
	/// </summary>
	private static readonly HashSet<int> LoggedMatches = new HashSet<int>();
	private static readonly HashSet<int> LoggedSuppressions = new HashSet<int>();
	private const string BankRobbersUnitBaseName = "Safe_1 Prefabs_VB";

	private static bool Prefix(MovementHandler __instance) {
		if (__instance == null) {
			return true;
		}

		Unit unit = __instance.GetComponentInParent<Unit>();
		if (unit == null || unit.unitBlueprint == null || unit.unitBlueprint.UnitBase == null) {
			return true;
		}

		string unitBaseName = unit.unitBlueprint.UnitBase.name;
		string entityName = unit.unitBlueprint.Entity != null
			? unit.unitBlueprint.Entity.Name
			: string.Empty;
		// The entity test is a case-insensitive substring match, so it can catch units whose base
		// name differs from the constant.
		bool isBankRobbersUnit =
			string.Equals(unitBaseName, BankRobbersUnitBaseName, StringComparison.Ordinal)
			|| (!string.IsNullOrEmpty(entityName)
				&& entityName.IndexOf("Bank Robbers", StringComparison.OrdinalIgnoreCase) >= 0);

		// Ordinary units use the shared stop rule. Clearing both input and force before skipping
		// leaves neither stored value in place while the unit is held.
		if (!isBankRobbersUnit
			&& BannerBearerMovementStopLogic.IsStopped(__instance.data, __instance)) {
			BannerBearerMovementStopLogic.ClearInput(__instance.data);
			BannerBearerMovementStopLogic.ClearForce(__instance);
			return false;
		}

		if (!isBankRobbersUnit) {
			return true;
		}

		// GetComponentsInChildren includes the unit itself. The loops below skip it, but the
		// logged descendantUnits count still includes it.
		Unit[] childUnits = unit.GetComponentsInChildren<Unit>(true);
		RiderHolder riderHolder = unit.GetComponent<RiderHolder>();
		int riderCount = riderHolder != null && riderHolder.riders != null
			? riderHolder.riders.Count
			: 0;
		float dontMoveFor = GetNoWalkTime(unit.data);
		int otherHolderCount = __instance.otherHolders != null
			? __instance.otherHolders.Count
			: 0;
		// Collects "name dontMoveFor=value" entries joined by "; " for the one-time log; a value
		// of -1 marks a carrier with no readable timer.
		string carrierStates = string.Empty;

		if (riderHolder != null && riderHolder.riders != null) {
			for (int i = 0; i < riderHolder.riders.Count; i++) {
				GameObject riderObject = riderHolder.riders[i];
				Unit riderUnit = riderObject != null
					? riderObject.GetComponentInChildren<Unit>(true)
					: null;
				if (riderUnit == null) {
					continue;
				}
				string riderName = riderUnit.unitBlueprint != null
						&& riderUnit.unitBlueprint.Entity != null
					? riderUnit.unitBlueprint.Entity.Name
					: riderUnit.name;
				if (carrierStates.Length > 0) {
					carrierStates += "; ";
				}
				carrierStates += riderName + " dontMoveFor="
					+ GetNoWalkTime(riderUnit.data).ToString("0.###");
			}
		}

		if (__instance.otherHolders != null) {
			for (int i = 0; i < __instance.otherHolders.Count; i++) {
				RigidbodyHolder holder = __instance.otherHolders[i];
				if (holder == null) {
					continue;
				}
				Unit holderUnit = holder.data != null ? holder.data.unit : null;
				string holderName = holderUnit != null
						&& holderUnit.unitBlueprint != null
						&& holderUnit.unitBlueprint.Entity != null
					? holderUnit.unitBlueprint.Entity.Name
					: holder.name;
				if (carrierStates.Length > 0) {
					carrierStates += "; ";
				}
				carrierStates += holderName + " dontMoveFor="
					+ GetNoWalkTime(holder.data).ToString("0.###");
			}
		}

		for (int i = 0; i < childUnits.Length; i++) {
			Unit childUnit = childUnits[i];
			if (childUnit == null || childUnit == unit) {
				continue;
			}
			float childDontMoveFor = GetNoWalkTime(childUnit.data);
			string childName = childUnit.unitBlueprint != null
					&& childUnit.unitBlueprint.Entity != null
				? childUnit.unitBlueprint.Entity.Name
				: childUnit.name;
			if (carrierStates.Length > 0) {
				carrierStates += "; ";
			}
			carrierStates += childName + " dontMoveFor="
				+ childDontMoveFor.ToString("0.###");
		}

		int safeUnitId = unit.GetInstanceID();
		if (LoggedMatches.Add(safeUnitId)) {
			Debug.Log("[Totally Accurate Quality of Life] Bank Robbers force check matched: base='" + unitBaseName
				+ "', entity='" + entityName + "', noWalkFor="
				+ dontMoveFor.ToString("0.###")
				+ ", riders=" + riderCount.ToString()
				+ ", otherHolders=" + otherHolderCount.ToString()
				+ ", descendantUnits=" + childUnits.Length.ToString()
				+ ", carriers=[" + carrierStates + "].");
		}

		// Without the reflected field every timer reads -1, so nothing can be suppressed and the
		// original step runs.
		if (DontMoveForField == null) {
			return true;
		}
		// For example, an own dontMoveFor of 0.4 skips the step at once without checking carriers.
		// This path does not clear input or force.
		if (dontMoveFor > 0.0f) {
			if (LoggedSuppressions.Add(safeUnitId)) {
				Debug.Log("[Totally Accurate Quality of Life] Suppressed Bank Robbers safe force because the combined unit has an active no-walk timer.");
			}
			return false;
		}

		// Carriers are checked in this order: other holders, then riders, then descendant units.
		// The first one with a positive timer skips the step and sets the logged reason.
		if (__instance.otherHolders != null) {
			for (int i = 0; i < __instance.otherHolders.Count; i++) {
				RigidbodyHolder holder = __instance.otherHolders[i];
				if (holder != null && GetNoWalkTime(holder.data) > 0.0f) {
					LogSuppression(safeUnitId, "a linked carrier has an active no-walk timer");
					return false;
				}
			}
		}
		if (riderHolder != null && riderHolder.riders != null) {
			for (int i = 0; i < riderHolder.riders.Count; i++) {
				GameObject riderObject = riderHolder.riders[i];
				Unit riderUnit = riderObject != null
					? riderObject.GetComponentInChildren<Unit>(true)
					: null;
				if (riderUnit != null && GetNoWalkTime(riderUnit.data) > 0.0f) {
					LogSuppression(safeUnitId, "a Bank Robber rider has an active no-walk timer");
					return false;
				}
			}
		}
		for (int i = 0; i < childUnits.Length; i++) {
			Unit childUnit = childUnits[i];
			if (childUnit != null && childUnit != unit && GetNoWalkTime(childUnit.data) > 0.0f) {
				LogSuppression(safeUnitId, "a child carrier has an active no-walk timer");
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Returns -1 for null data or a missing field, so every "&gt; 0" test treats both cases as no
	/// active timer.
	/// </summary>
	private static float GetNoWalkTime(DataHandler data) {
		if (data == null || DontMoveForField == null) {
			return -1.0f;
		}
		return (float)DontMoveForField.GetValue(data);
	}

	private static void LogSuppression(int safeUnitId, string reason) {
		if (LoggedSuppressions.Add(safeUnitId)) {
			Debug.Log("[Totally Accurate Quality of Life] Suppressed Bank Robbers safe force because "
				+ reason + ".");
		}
	}
}
