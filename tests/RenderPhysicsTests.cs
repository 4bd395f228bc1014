/*
 * Tests plugin changes to rendering and physics: fog is not rendered in the main menu, the pharaoh
 * dodge and curse treat unusual rigs differently, and a short projectile cast is checked. Rigged
 * builds a unit with optional legs and one rigidbody per given mass, and Dodge fires a dodge on it
 * and returns the first rig's velocity. An unusual rig here means more than four rigs, rigs
 * lighter than 1, or fewer than four rigs with positive mass.
 */
using System.Linq;
using Landfall.TABS;
using UnityEngine;
using Xunit;

public class RenderPhysicsTests : GameTest
{
    /// <summary>
    /// A force of 4 along z, so a divided push on a rig of mass m gives velocity 4/m, for example 2
    /// for mass 2 and 5 for mass 0.8.
    /// </summary>
    private static readonly Vector3 Push = new Vector3(0f, 0f, 4f);

    /// <summary>A unit with both legs and rigs of the given masses.</summary>
    private static Unit Rigged(params float[] masses)
    {
        Unit unit = NewUnit("UNIT_MUMMY");
        unit.data.legLeft = Child(unit, "LegL").transform;
        unit.data.legRight = Child(unit, "LegR").transform;
        RigidbodyHolder holder = unit.gameObject.AddComponent<RigidbodyHolder>();
        // Select makes one Rig child per mass; the masses are set in the loop after the array
        // exists.
        holder.AllRigs = masses.Select(mass => Child(unit, "Rig").AddComponent<Rigidbody>()).ToArray();
        for (int i = 0; i < masses.Length; i++)
            holder.AllRigs[i].mass = masses[i];
        return unit;
    }

    private static Vector3 Dodge(Unit unit, string name)
    {
        DodgeMove dodge = Child(unit, name).AddComponent<DodgeMove>();
        dodge.force = Push;
        dodge.DoMove();
        // The dodge's divide flag is still set after the move, yet the pharaoh dodge on an unusual
        // rig is expected to push undivided.
        Assert.True(Get<bool>(dodge, "divideForceByMass"));
        return unit.GetComponent<RigidbodyHolder>().AllRigs[0].velocity;
    }

    [Fact]
    public void NoFogInTheMainMenu()
    {
        SCPE.FogRenderer fog = new SCPE.FogRenderer();
        TABSSceneManager.ActiveScene = TABSSceneManager.MainMenuScene;
        fog.Render();
        Assert.Equal(0, fog.renderCount);
        TABSSceneManager.ActiveScene = "Battle";
        fog.Render();
        Assert.Equal(1, fog.renderCount);
    }

    [Fact]
    public void PharaohDodgeOnAnUnusualRigPushesUndividedAndNotWithoutLegs()
    {
        // Six light rigs make an unusual rig, so every rig, not only the first, gets the full
        // Push.
        Unit unit = Rigged(0.8f, 0.8f, 0.8f, 0.8f, 0.8f, 0.8f);
        Assert.Equal(Push, Dodge(unit, "E_Pharaoh_Dodge"));
        Assert.All(unit.GetComponent<RigidbodyHolder>().AllRigs, rig => Assert.Equal(Push, rig.velocity));

        Unit legless = Rigged(0.8f, 0.8f, 0.8f, 0.8f, 0.8f, 0.8f);
        // With a leg missing, the pharaoh dodge is expected to push nothing.
        legless.data.legRight = null;
        Assert.Equal(Vector3.zero, Dodge(legless, "E_Pharaoh_Dodge"));
    }

    [Fact]
    public void UnusualRigRules()
    {
        // Four rigs of mass 1 or more with both legs is a usual rig: the dodge divides by mass.
        Assert.Equal(Push / 2f, Dodge(Rigged(2f, 2f, 2f, 2f), "E_Pharaoh_Dodge"));
        // Fewer than four rigs with positive mass is unusual.
        Assert.Equal(Push, Dodge(Rigged(2f, 2f, 2f, 0f), "E_Pharaoh_Dodge"));
        // Another dodge divides, whatever the rig.
        Assert.Equal(Push / 0.8f, Dodge(Rigged(0.8f, 0.8f, 0.8f, 0.8f), "Dodge"));
    }

    [Fact]
    public void PharaohEffectPushesNoUnusualRig()
    {
        foreach (bool unusual in new[] { true, false })
        {
            Unit unit = unusual ? Rigged(0.8f, 0.8f, 0.8f, 0.8f, 0.8f, 0.8f) : Rigged(2f, 2f, 2f, 2f);
            DamageOverTimeEffect effect = Child(unit, "E_Pharaoh_Curse").AddComponent<DamageOverTimeEffect>();
            effect.forcePerStack = 3f;
            // The curse's force setting must stay 3 afterwards. A usual rig is pushed up by 3,
            // while an unusual rig is not pushed.
            effect.Update();
            Assert.Equal(3f, effect.forcePerStack);
            Assert.Equal(unusual ? Vector3.zero : Vector3.up * 3f, unit.GetComponent<RigidbodyHolder>().AllRigs[0].velocity);
        }
    }

    [Fact]
    public void SlowProjectileCastsAlongAUnitDirection()
    {
        RaycastTrail trail = new GameObject("Arrow").AddComponent<RaycastTrail>();
        // The arrow moved only 0.02 from the origin, yet the cast direction is expected to be of
        // unit length with the distance 0.02 held separately.
        trail.transform.position = new Vector3(0f, 0f, 0.02f);
        trail.Check();
        Assert.Equal(new Vector3(0f, 0f, 1f), trail.commands[0].direction);
        Assert.Equal(0.02f, trail.commands[0].distance);
    }
}
