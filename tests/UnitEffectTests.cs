/*
 * Tests effects that depend on who spawned them. The caster is picked out by the GUID of its
 * blueprint's entity, so WizardId gets the team-aware handling and any other id, such as 5, keeps
 * the plain spawn. The tests also check that a healed cactus fires no thorns, that the damage
 * context survives a thrown exception and a nested call, and that chariot parts, matched by GUID
 * or entity name, get a fixed turn speed.
 */
using System;
using Landfall.TABS;
using UnityEngine;
using Xunit;

public class UnitEffectTests : GameTest
{
    /// <summary>
    /// GUID given to the caster's blueprint entity through NewUnit; it is the only id that takes
    /// the wizard path in these tests.
    /// </summary>
    private const int WizardId = 1760500345;

    private static AddTargetableEffect Caster(int id)
    {
        Unit caster = NewUnit("UNIT_CASTER", id);
        // Blue team and a damage multiplier of 2, both expected to carry over to the effect
        // spawned on the target.
        caster.Team = Team.Blue;
        AddTargetableEffect spell = Child(caster, "Staff").AddComponent<AddTargetableEffect>();
        spell.EffectPrefab = new GameObject("E_Spell").AddComponent<UnitEffectBase>();
        Child(spell.EffectPrefab, "Blast").AddComponent<Explosion>();
        spell.damageMultiplier = 2f;
        return spell;
    }

    [Fact]
    public void WizardSpellEffectGetsTheCastersTeam()
    {
        AddTargetableEffect spell = Caster(WizardId);
        Unit target = NewUnit("UNIT_TARGET");
        spell.DoEffect(spell.transform, target.transform);
        UnitEffectBase effect = target.GetComponentInChildren<UnitEffectBase>();
        // The effect is expected under the target, with a blue TeamHolder, the multiplier 2, and
        // its effect run once.
        Assert.Same(target.transform, effect.transform.parent);
        Assert.Equal(Team.Blue, effect.GetComponent<TeamHolder>().team);
        Assert.Equal(2f, effect.damageMultiplier);
        Assert.Equal(1, effect.doEffectCount);

        // A second cast on the same target makes no second effect and pings the existing one once.
        spell.DoEffect(spell.transform, target.transform);
        Assert.Single(target.GetComponentsInChildren<UnitEffectBase>());
        Assert.Equal(1, effect.pingCount);

        Unit dead = NewUnit("UNIT_DEAD");
        // A dead target receives no effect at all.
        dead.data.Dead = true;
        spell.DoEffect(spell.transform, dead.transform);
        Assert.Null(dead.GetComponentInChildren<UnitEffectBase>());
    }

    [Fact]
    public void AnotherCastersEffectKeepsThePlainSpawn()
    {
        AddTargetableEffect spell = Caster(5);
        Unit target = NewUnit("UNIT_TARGET");
        spell.DoEffect(spell.transform, target.transform);
        UnitEffectBase effect = target.GetComponentInChildren<UnitEffectBase>();
        Assert.Equal(1, effect.doEffectCount);
        // The plain path adds no TeamHolder.
        Assert.Null(effect.GetComponent<TeamHolder>());
    }

    [Fact]
    public void WizardSpellExplosionFightsForTheWizard()
    {
        foreach (int id in new[] { WizardId, 5 })
        {
            Unit spawner = NewUnit("UNIT_SPAWNER", id);
            spawner.Team = Team.Blue;
            TeamHolder holder = new GameObject("E_Spell").AddComponent<TeamHolder>();
            // The explosion finds the spawner unit through the holder's spawner, a child of that
            // unit.
            holder.spawner = Child(spawner, "Hand");
            Explosion explosion = Child(holder, "Blast").AddComponent<Explosion>();
            // Both flags start true. The wizard's explosion is expected to clear them and take the
            // blue team, holder and owner, while id 5 keeps the flags and the default red team.
            explosion.ignoreTeamMates = explosion.onlyTeamMates = true;
            explosion.Start();

            bool wizard = id == WizardId;
            Assert.Equal(wizard ? Team.Blue : Team.Red, Get<Team>(explosion, "team"));
            Assert.Equal(wizard ? holder : null, Get<TeamHolder>(explosion, "teamHolder"));
            Assert.Equal(wizard ? spawner : null, Get<Unit>(explosion, "ownUnit"));
            Assert.Equal(!wizard, explosion.ignoreTeamMates);
            Assert.Equal(!wizard, explosion.onlyTeamMates);
        }
    }

    private static ConditionalEvent Event(Unit unit, string name, Action onEvent)
    {
        ConditionalEvent conditionalEvent = Child(unit, name).AddComponent<ConditionalEvent>();
        conditionalEvent.onEvent = onEvent;
        return conditionalEvent;
    }

    [Fact]
    public void HealedCactusFiresNoThorns()
    {
        Unit cactus = NewUnit("UNIT_WESTERN_CACTUS");
        HealthHandler health = cactus.gameObject.AddComponent<HealthHandler>();
        int thorns = 0, other = 0;
        Event(cactus, "Other", () => other++);
        // The thorn event is matched by name even with the Clone suffix. A heal, as negative
        // damage, fires only the other event, and real damage fires both.
        Event(cactus, "Move_cactus(Clone)", () => thorns++);
        health.TakeDamage(-10f, Vector3.zero);
        Assert.Equal(0, thorns);
        Assert.Equal(1, other);
        health.TakeDamage(10f, Vector3.zero);
        Assert.Equal(1, thorns);
        Assert.Equal(2, other);
    }

    [Fact]
    public void DamageContextIsRestoredAfterAThrowAndAfterANestedCall()
    {
        Unit cactus = NewUnit("UNIT_CACTUS");
        HealthHandler health = cactus.gameObject.AddComponent<HealthHandler>();
        Unit bystander = NewUnit("UNIT_BYSTANDER");
        HealthHandler bystanderHealth = bystander.gameObject.AddComponent<HealthHandler>();
        // The event at 695 calls whatever first holds when it fires, so reassigning first later
        // changes that event's behaviour.
        Action first = () => throw new InvalidOperationException();
        int thorns = 0;
        Event(cactus, "Other", () => first());
        ConditionalEvent thornEvent = Event(cactus, "Move_cactus", () => thorns++);

        // The exception escapes the heal, and the later direct thorn call still fires, so the heal
        // context was cleared despite the throw.
        Assert.Throws<InvalidOperationException>(() => health.TakeDamage(-10f, Vector3.zero));
        thornEvent.OnUnitDamaged(0f);
        Assert.Equal(1, thorns);

        // A nested call on another unit hands the outer heal back, so the thorns stay filtered.
        first = () => bystanderHealth.TakeDamage(5f, Vector3.zero);
        // The nested damage on the bystander happens inside this heal, and the thorns still do not
        // fire.
        health.TakeDamage(-10f, Vector3.zero);
        Assert.Equal(1, thorns);
    }

    [Fact]
    public void ChariotPartsTurnAtTenPointEight()
    {
        // Three parts are matched by GUID and the cart by entity name; each gets turn speed 10.8
        // on Start, whatever it was before.
        foreach (Unit part in new[] { NewUnit("A", 115557157), NewUnit("B", 2091056717), NewUnit("C", 1619128563), NewUnit("UNIT_Chariot_Cart") })
        {
            part.turnSpeed = 3f;
            part.Start();
            Assert.Equal(10.8f, part.turnSpeed);
        }

        // A different id and name keep the turn speed they were given.
        Unit other = NewUnit("UNIT_CART", 7);
        other.turnSpeed = 3f;
        other.Start();
        Assert.Equal(3f, other.turnSpeed);
    }
}
