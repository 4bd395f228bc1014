/*
 * Shows a magazine and reload readout beside the weapon icons of a possessed unit and hides that
 * unit's own health bar meanwhile. A Reload prefix stamps the start time for each weapon. The
 * UpdateUnitUI postfix reads the private possess UI, keeps the bar hidden and refreshes one label
 * per hand from the unit's range weapons. EnterUnit hides the bar, ExitUnit and OnDisable restore
 * it, and EndPossess hides the labels. State lives in ConditionalWeakTables keyed by controller,
 * UI or weapon, which do not keep those keys alive.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Landfall.TABS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[HarmonyPatch(typeof(RangeWeapon), "Reload")]
internal static class PossessedMagazineReloadStartPatch {
	private static void Prefix(RangeWeapon __instance) {
		PossessedMagazineHud.RecordReloadStart(__instance);
	}
}

[HarmonyPatch(typeof(CameraAbilityPossess), "UpdateUnitUI")]
internal static class PossessedMagazineHudPatch {
	private static readonly FieldInfo PossessUIField =
		AccessTools.Field(typeof(CameraAbilityPossess), "possessUI");

	private static void Postfix(CameraAbilityPossess __instance) {
		if (__instance == null || PossessUIField == null) {
			return;
		}

		CameraAbilityPossessUI ui =
			PossessUIField.GetValue(__instance) as CameraAbilityPossessUI;
		if (ui == null) {
			return;
		}

		// This runs on every refresh as well as on EnterUnit. For the same unit it only hides the
		// bar again and leaves the saved state alone.
		PossessedUnitHealthbar.Hide(__instance);

		// A weapon that is not a RangeWeapon becomes null, and UpdateSlot then hides that hand's
		// label.
		WeaponHandler weaponHandler = __instance.currentUnit != null
			? __instance.currentUnit.GetComponentInChildren<WeaponHandler>()
			: null;
		PossessedMagazineHud.Update(
			ui,
			weaponHandler != null ? weaponHandler.leftWeapon as RangeWeapon : null,
			weaponHandler != null ? weaponHandler.rightWeapon as RangeWeapon : null);
	}
}

[HarmonyPatch(typeof(CameraAbilityPossess), "EnterUnit")]
internal static class PossessedUnitHealthbarEnterPatch {
	private static void Postfix(CameraAbilityPossess __instance) {
		PossessedUnitHealthbar.Hide(__instance);
	}
}

[HarmonyPatch(typeof(CameraAbilityPossess), "ExitUnit")]
internal static class PossessedUnitHealthbarExitPatch {
	private static void Prefix(CameraAbilityPossess __instance) {
		PossessedUnitHealthbar.Restore(__instance);
	}
}

[HarmonyPatch(typeof(CameraAbilityPossess), "OnDisable")]
internal static class PossessedUnitHealthbarDisablePatch {
	private static void Prefix(CameraAbilityPossess __instance) {
		PossessedUnitHealthbar.Restore(__instance);
	}
}

internal static class PossessedUnitHealthbar {
	private static readonly FieldInfo HealthbarField =
		AccessTools.Field(typeof(Unit), "m_unitUI");
	/// <summary>
	/// Keeps one saved state per possess controller: the unit whose bar was hidden and whether that
	/// bar was active before.
	/// </summary>
	private static readonly ConditionalWeakTable<CameraAbilityPossess,
		VisibilityState> States = new ConditionalWeakTable<CameraAbilityPossess,
		VisibilityState>();

	private sealed class VisibilityState {
		internal Unit Unit;
		internal bool WasActive;
	}

	internal static void Hide(CameraAbilityPossess controller) {
		if (controller == null || !controller.IsPossessing
			|| controller.currentUnit == null) {
			return;
		}

		Unit unit = controller.currentUnit;
		VisibilityState state;
		// For the same recorded unit it only hides again, so WasActive keeps the value from before
		// possession rather than the hidden one.
		if (States.TryGetValue(controller, out state) && state.Unit == unit) {
			unit.SetHealthBarActive(false);
			return;
		}

		// For a different unit it first restores the previous unit's bar. That also removes the
		// entry, so the Add below cannot meet an existing key.
		Restore(controller);
		Component healthbar = HealthbarField != null
			? HealthbarField.GetValue(unit) as Component
			: null;
		// With no m_unitUI component nothing is recorded and the bar is left as it is.
		if (healthbar == null) {
			return;
		}

		States.Add(controller, new VisibilityState {
			Unit = unit,
			WasActive = healthbar.gameObject.activeSelf
		});
		unit.SetHealthBarActive(false);
	}

	internal static void Restore(CameraAbilityPossess controller) {
		VisibilityState state;
		if (controller == null || !States.TryGetValue(controller, out state)) {
			return;
		}

		// The entry is removed before restoring, so a second Restore, for example OnDisable after
		// ExitUnit, does nothing.
		States.Remove(controller);
		if (state.Unit != null) {
			state.Unit.SetHealthBarActive(state.WasActive);
		}
	}
}

[HarmonyPatch(typeof(CameraAbilityPossessUI), "EndPossess")]
internal static class PossessedMagazineHudEndPatch {
	private static void Postfix(CameraAbilityPossessUI __instance) {
		PossessedMagazineHud.Hide(__instance);
	}
}

internal static class PossessedMagazineHud {
	private sealed class HudLabels {
		internal TextMeshProUGUI Left;
		internal TextMeshProUGUI Right;
	}

	/// <summary>
	/// Wraps the float because ConditionalWeakTable values must be reference types.
	/// </summary>
	private sealed class ReloadStart {
		internal readonly float Time;

		internal ReloadStart(float time) {
			Time = time;
		}
	}

	private static readonly ConditionalWeakTable<CameraAbilityPossessUI,
		HudLabels> Labels = new ConditionalWeakTable<CameraAbilityPossessUI,
		HudLabels>();
	private static readonly ConditionalWeakTable<RangeWeapon,
		ReloadStart> ReloadStarts = new ConditionalWeakTable<RangeWeapon,
		ReloadStart>();
	private const float LabelWidth = 156.0f;
	private const float LabelHeight = 38.0f;
	private const float IconGap = 8.0f;

	internal static void RecordReloadStart(RangeWeapon weapon) {
		if (weapon == null || weapon.reloadTime <= 0.0f) {
			return;
		}
		// ConditionalWeakTable.Add throws on an existing key, so the old start is removed first.
		// Each Reload call restarts the countdown.
		ReloadStarts.Remove(weapon);
		ReloadStarts.Add(weapon, new ReloadStart(Time.time));
	}

	internal static void Update(CameraAbilityPossessUI ui,
		RangeWeapon leftWeapon,
		RangeWeapon rightWeapon) {
		if (ui == null || ui.UI == null) {
			return;
		}

		RectTransform rootRect = ui.UI.transform as RectTransform;
		if (rootRect == null) {
			rootRect = ui.transform as RectTransform;
		}
		if (rootRect == null) {
			return;
		}

		HudLabels labels = GetOrCreateLabels(ui, rootRect);
		if (labels == null) {
			return;
		}

		UpdateSlot(ui.leftW, labels.Left, leftWeapon, true, rootRect);
		UpdateSlot(ui.rightW, labels.Right, rightWeapon, false, rootRect);
	}

	internal static void Hide(CameraAbilityPossessUI ui) {
		HudLabels labels;
		if (ui != null && Labels.TryGetValue(ui, out labels)) {
			SetVisible(labels.Left, false);
			SetVisible(labels.Right, false);
		}
	}

	private static HudLabels GetOrCreateLabels(CameraAbilityPossessUI ui,
			RectTransform rootRect) {
		HudLabels labels;
		if (Labels.TryGetValue(ui, out labels)) {
			return labels;
		}

		labels = new HudLabels();
		// Each label takes its style from its own hand's text, or from the other hand's text when
		// its own is null.
		labels.Left = CreateLabel("TAQoL_LeftMagazineText", rootRect, ui.leftT ?? ui.rightT, true);
		labels.Right = CreateLabel("TAQoL_RightMagazineText", rootRect, ui.rightT ?? ui.leftT, false);
		// If either label is missing, both are destroyed and nothing is cached, so the next update
		// tries again.
		if (labels.Left == null || labels.Right == null) {
			if (labels.Left != null) {
				UnityEngine.Object.Destroy(labels.Left.gameObject);
			}
			if (labels.Right != null) {
				UnityEngine.Object.Destroy(labels.Right.gameObject);
			}
			return null;
		}
		Labels.Add(ui, labels);
		return labels;
	}

	private static TextMeshProUGUI CreateLabel(string objectName,
		RectTransform parent,
		TextMeshProUGUI styleSource,
		bool alignRight) {
		if (parent == null) {
			return null;
		}

		GameObject labelObject = new GameObject(objectName,
			typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
		labelObject.transform.SetParent(parent, false);
		TextMeshProUGUI label = labelObject.GetComponent<TextMeshProUGUI>();
		RectTransform rect = label.rectTransform;
		// Putting both anchors at the parent's pivot makes anchoredPosition an offset from that
		// pivot. This is the same origin that InverseTransformPoint gives in UpdateSlot.
		rect.anchorMin = parent.pivot;
		rect.anchorMax = parent.pivot;
		// The left label pivots on its right edge and the right label on its left edge, so each
		// one grows away from its icon.
		rect.pivot = alignRight ? new Vector2(1.0f, 0.5f) : new Vector2(0.0f, 0.5f);
		rect.sizeDelta = new Vector2(LabelWidth, LabelHeight);
		rect.localScale = Vector3.one;
		label.raycastTarget = false;
		label.alignment = alignRight
			? TextAlignmentOptions.MidlineRight
			: TextAlignmentOptions.MidlineLeft;
		// The size is 72% of the source size, kept between 10 and 14. For example, a 24-point
		// source gives 14 and a 16-point source gives 11.52.
		label.fontSize = styleSource != null
			? Mathf.Clamp(styleSource.fontSize * 0.72f, 10.0f, 14.0f)
			: 12.0f;
		label.color = styleSource != null ? styleSource.color : Color.white;
		if (styleSource != null && styleSource.font != null) {
			label.font = styleSource.font;
			label.fontSharedMaterial = styleSource.fontSharedMaterial;
		}
		label.text = string.Empty;
		labelObject.SetActive(false);
		return label;
	}

	private static void UpdateSlot(GameObject slotObject,
			TextMeshProUGUI label,
			RangeWeapon weapon,
			bool isLeft,
			RectTransform rootRect) {
		// Weapons with a magazine size of 1 or less get no counter.
		if (label == null || slotObject == null || weapon == null || weapon.magSize <= 1) {
			SetVisible(label, false);
			return;
		}

		RectTransform slotRect = slotObject.transform as RectTransform;
		if (slotRect == null) {
			SetVisible(label, false);
			return;
		}

		// GetWorldCorners returns bottom-left, top-left, top-right and bottom-right. The left slot
		// therefore uses the middle of its left edge and the right slot the middle of its right
		// edge.
		Vector3[] corners = new Vector3[4];
		slotRect.GetWorldCorners(corners);
		Vector3 iconCenter = isLeft
			? (corners[0] + corners[1]) * 0.5f
			: (corners[2] + corners[3]) * 0.5f;
		Vector3 local = rootRect.InverseTransformPoint(iconCenter);
		// With the pivots set in CreateLabel, the label's near edge sits 8 local units outside the
		// icon's edge: leftwards for the left hand and rightwards for the right.
		float outwardGap = isLeft ? -IconGap : IconGap;

		label.rectTransform.anchoredPosition =
			new Vector2(local.x + outwardGap, local.y);

		// Invariant culture keeps the numbers independent of locale, for example "Magazine: 3/8".
		string text = "Magazine: " +
			weapon.GetAmmo().ToString(CultureInfo.InvariantCulture) + "/" +
			weapon.magSize.ToString(CultureInfo.InvariantCulture);
		float remaining;
		if (TryGetReloadRemaining(weapon, out remaining)) {
			text += "\nReload: " +
				remaining.ToString("F3", CultureInfo.InvariantCulture) + "s";
		}
		label.text = text;
		SetVisible(label, true);
	}

	private static bool TryGetReloadRemaining(RangeWeapon weapon, out float remaining) {
		remaining = 0.0f;
		ReloadStart start;
		// The countdown shows only while the magazine is not full. After the reload time has
		// elapsed it stays at 0 while the magazine is empty, and ends once rounds are back.
		// Example: a reload time of 2.5 started 1.2s ago shows "Reload: 1.300s".
		if (weapon == null || weapon.reloadTime <= 0.0f
				|| weapon.GetAmmo() >= weapon.magSize
				|| !ReloadStarts.TryGetValue(weapon, out start)) {
			return false;
		}

		// Both timestamps come from Time.time, so the countdown follows scaled game time.
		float elapsed = Time.time - start.Time;
		if (elapsed >= weapon.reloadTime && weapon.GetAmmo() > 0) {
			return false;
		}
		remaining = Mathf.Max(0.0f, weapon.reloadTime - elapsed);
		return true;
	}

	private static void SetVisible(TextMeshProUGUI label, bool visible) {
		if (label != null && label.gameObject.activeSelf != visible) {
			label.gameObject.SetActive(visible);
		}
	}
}
