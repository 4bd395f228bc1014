/*
 * Takes over the spawn of a targetable effect (the two-Transform DoEffect overload that
 * TargetMethod picks) when the effect's source unit has the wizard entity ID from
 * WizardSpellExplosionPatchLogic. In that case the effect is spawned here, so it carries the
 * caster's team. In every other case the method returns true, and Harmony runs the original
 * method. The source unit and team holder come from private fields read by reflection. If the unit
 * field gives nothing, they are taken from the team components under startPoint's root.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

[HarmonyPatch]
internal static class AddTargetableExplosionTeamPatch
{
    /// <summary>
    /// Either FieldInfo is null if its field is not found, and Prefix then treats that value as
    /// null instead of reading it.
    /// </summary>
    private static readonly FieldInfo SourceUnitField = AccessTools.Field(typeof(AddTargetableEffect), "unit");
    private static readonly FieldInfo SourceTeamHolderField = AccessTools.Field(typeof(AddTargetableEffect), "rootTeamHolder");

    private static MethodBase TargetMethod()
    {
        return AccessTools.Method(typeof(AddTargetableEffect), "DoEffect", new Type[] { typeof(Transform), typeof(Transform) });
    }

    private static bool Prefix(AddTargetableEffect __instance, Transform startPoint, Transform target)
    {
        // A Harmony prefix that returns true lets the original method run, so any input this patch
        // cannot handle keeps the default behavior.
        if (__instance == null || __instance.EffectPrefab == null || target == null)
        {
            return true;
        }

        // Only prefabs with an Explosion somewhere in their children, inactive ones included, are
        // taken over.
        Explosion prefabExplosion = __instance.EffectPrefab.GetComponentInChildren<Explosion>(true);
        if (prefabExplosion == null)
        {
            return true;
        }

        Unit sourceUnit = SourceUnitField != null ? SourceUnitField.GetValue(__instance) as Unit : null;
        TeamHolder sourceTeamHolder = SourceTeamHolderField != null ? SourceTeamHolderField.GetValue(__instance) as TeamHolder : null;
        if (sourceUnit == null && startPoint != null)
        {
            TeamHolder.GetTeamRelevantComponents(startPoint.root, ref sourceUnit, ref sourceTeamHolder);
        }

        // Keep the original spawn path for everything except wizard spell explosions.
        if (sourceUnit == null || sourceUnit.Entity.GUID.m_ID != WizardSpellExplosionPatchLogic.WizardEntityId)
        {
            return true;
        }

        // Returning false here also skips the original method, so nothing spawns on a dead target
        // or on one with no DataHandler.
        DataHandler targetData = target.root.GetComponentInChildren<DataHandler>();
        if (targetData == null || targetData.Dead)
        {
            return false;
        }

        // A non-null result is treated as an effect already on the target, so it is pinged instead
        // of a second instance being stacked.
        UnitEffectBase existingEffect = UnitEffectBase.AddEffectToTarget(target.gameObject, __instance.EffectPrefab);
        if (existingEffect != null)
        {
            existingEffect.Ping();
            return false;
        }

        UnitEffectBase spawnedEffect = UnityEngine.Object.Instantiate<UnitEffectBase>(__instance.EffectPrefab, target.root);
        spawnedEffect.transform.position = target.root.position;
        spawnedEffect.damageMultiplier = __instance.damageMultiplier;
        // The team holder is attached before DoEffect, so the explosion starts out with the
        // caster's team.
        TeamHolder.AddTeamHolder(spawnedEffect.gameObject, sourceUnit, sourceTeamHolder);
        spawnedEffect.DoEffect();
        return false;
    }
}
