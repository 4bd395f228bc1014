/*
 * Rewrites the team data of an explosion placed under a TeamHolder whose spawner belongs to the
 * wizard entity. It sets the holder's team and the explosion's private teamHolder, team and
 * ownUnit fields from the wizard, and turns off both team-filter flags. The same routine runs as a
 * prefix on both Explosion.Start and Explosion.Explode, so the change is applied whichever of them
 * runs first and is applied again before the blast. The targetable-effect patch also reads
 * WizardEntityId to decide which spawns it takes over.
 */
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

internal static class WizardSpellExplosionPatchLogic
{
    internal const int WizardEntityId = 1760500345;
    private static bool _loggedWizardExplosion;
    /// <summary>
    /// Each of these may be null if its field is missing, and its write below is then skipped.
    /// </summary>
    private static readonly FieldInfo ExplosionTeamHolderField = AccessTools.Field(typeof(Explosion), "teamHolder");
    private static readonly FieldInfo ExplosionTeamField = AccessTools.Field(typeof(Explosion), "team");
    private static readonly FieldInfo ExplosionOwnUnitField = AccessTools.Field(typeof(Explosion), "ownUnit");

    internal static void FixWizardExplosion(Explosion explosion)
    {
        if (explosion == null)
        {
            return;
        }

        TeamHolder teamHolder = explosion.GetComponentInParent<TeamHolder>();
        if (teamHolder == null)
        {
            return;
        }

        // The spawner may be any child object of the unit, so the Unit is looked up through its
        // parents.
        Unit spawner = teamHolder.spawner != null ? teamHolder.spawner.GetComponentInParent<Unit>() : null;
        if (spawner == null || spawner.Entity.GUID.m_ID != WizardEntityId)
        {
            return;
        }

        teamHolder.team = spawner.Team;
        if (ExplosionTeamHolderField != null)
        {
            ExplosionTeamHolderField.SetValue(explosion, teamHolder);
        }

        if (ExplosionTeamField != null)
        {
            ExplosionTeamField.SetValue(explosion, spawner.Team);
        }

        if (ExplosionOwnUnitField != null)
        {
            ExplosionOwnUnitField.SetValue(explosion, spawner);
        }

        // Both flags are forced off for wizard explosions, whatever the prefab set.
        explosion.ignoreTeamMates = false;
        explosion.onlyTeamMates = false;

        if (!_loggedWizardExplosion)
        {
            Debug.Log("[Totally Accurate Quality of Life] Applied the Wizard explosion team fix.");
            _loggedWizardExplosion = true;
        }
    }
}

[HarmonyPatch(typeof(Explosion), "Start")]
internal static class WizardSpellExplosionStartPatch
{
    private static void Prefix(Explosion __instance)
    {
        WizardSpellExplosionPatchLogic.FixWizardExplosion(__instance);
    }
}

[HarmonyPatch(typeof(Explosion), "Explode")]
internal static class WizardSpellExplosionPatch
{
    private static void Prefix(Explosion __instance)
    {
        WizardSpellExplosionPatchLogic.FixWizardExplosion(__instance);
    }
}
