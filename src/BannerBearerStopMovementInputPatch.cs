/*
 * Holds a unit in place while a no-walk timer is running on it or on anything linked to it.
 * BannerBearerMovementStopLogic reads DataHandler's private dontMoveFor and writes
 * MovementHandler's private force by reflection. Its users are the two patches here and the
 * ordinary-unit path in BankRobbersStayBannerForcePatch.
 */
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.AI;
using UnityEngine;

internal static class BannerBearerMovementStopLogic {
	private static readonly FieldInfo DontMoveForField =
		AccessTools.Field(typeof(DataHandler), "dontMoveFor");
	private static readonly FieldInfo MovementForceField =
		AccessTools.Field(typeof(MovementHandler), "force");

	/// <summary>
	/// Checks the unit's own timer, then its other holders, its riders and finally every descendant
	/// unit, returning true at the first positive timer. The descendant scan includes the unit
	/// itself.
	/// </summary>
	internal static bool IsStopped(DataHandler data, MovementHandler movementHandler) {
		if (HasActiveTimer(data)) {
			return true;
		}

		if (movementHandler != null && movementHandler.otherHolders != null) {
			for (int i = 0; i < movementHandler.otherHolders.Count; i++) {
				RigidbodyHolder holder = movementHandler.otherHolders[i];
				if (holder != null && HasActiveTimer(holder.data)) {
					return true;
				}
			}
		}

		// The unit comes from data.unit, or from the movement handler's parents when that is null.
		// With neither, only the timers already checked count.
		Unit unit = data != null ? data.unit : null;
		if (unit == null && movementHandler != null) {
			unit = movementHandler.GetComponentInParent<Unit>();
		}
		if (unit == null) {
			return false;
		}

		RiderHolder riderHolder = unit.GetComponent<RiderHolder>();
		if (riderHolder != null && riderHolder.riders != null) {
			for (int i = 0; i < riderHolder.riders.Count; i++) {
				GameObject riderObject = riderHolder.riders[i];
				Unit riderUnit = riderObject != null
					? riderObject.GetComponentInChildren<Unit>(true)
					: null;
				if (riderUnit != null && HasActiveTimer(riderUnit.data)) {
					return true;
				}
			}
		}

		Unit[] childUnits = unit.GetComponentsInChildren<Unit>(true);
		for (int i = 0; i < childUnits.Length; i++) {
			if (childUnits[i] != null && HasActiveTimer(childUnits[i].data)) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns false when data is null or the field was not found, so a missing field never stops
	/// movement.
	/// </summary>
	internal static bool HasActiveTimer(DataHandler data) {
		return data != null
			&& DontMoveForField != null
			&& (float)DontMoveForField.GetValue(data) > 0.0f;
	}

	internal static void ClearInput(DataHandler data) {
		if (data != null && data.input != null) {
			data.input.inputDirection = Vector3.zero;
			data.input.shift = false;
		}
	}

	internal static void ClearForce(MovementHandler movementHandler) {
		if (movementHandler != null && MovementForceField != null) {
			MovementForceField.SetValue(movementHandler, Vector3.zero);
		}
	}
}

[HarmonyPatch(typeof(UnitAPI), "SetMovementSpeed")]
internal static class BannerBearerStopMovementInputPatch {
	/// <summary>
	/// Runs after the original, so input is cleared while the unit's own timer is positive. Holder
	/// and rider timers are not consulted here.
	/// </summary>
	private static void Postfix(UnitAPI __instance) {
		if (__instance == null) {
			return;
		}

		Unit unit = __instance.GetComponentInParent<Unit>();
		if (unit != null && unit.data != null
			&& BannerBearerMovementStopLogic.HasActiveTimer(unit.data)) {
			BannerBearerMovementStopLogic.ClearInput(unit.data);
		}
	}
}

[HarmonyPatch(typeof(WheelMovementHandler), "Update")]
internal static class BannerBearerStopWheelForcePatch {
	private static bool Prefix(WheelMovementHandler __instance) {
		if (__instance == null) {
			return true;
		}

		Unit unit = __instance.GetComponentInParent<Unit>();
		if (unit == null || unit.data == null) {
			return true;
		}

		// The handler may be inactive or null; IsStopped then still checks the unit's own timer,
		// its riders and its descendants.
		MovementHandler movementHandler = unit.GetComponentInChildren<MovementHandler>(true);
		if (!BannerBearerMovementStopLogic.IsStopped(unit.data, movementHandler)) {
			return true;
		}

		BannerBearerMovementStopLogic.ClearInput(unit.data);
		return false;
	}
}
