/*
 * Tests how movement is held back while a unit waits, through the private dontMoveFor field on a
 * unit's data that each test sets with Set. Walker gives a unit a MovementHandler that shares the
 * unit's data and is already steering along Forward, so a single BatchedFixedUpdate that is not
 * held back moves the unit by exactly Forward. The safe is held by waiting riders, whether linked
 * through a RiderHolder or through the handler's otherHolders, while any other unit is held only
 * by its own timer. The banner bearer is checked through UnitAPI input and wheel driving.
 */
using Landfall.TABS;
using Landfall.TABS.AI;
using UnityEngine;
using Xunit;

public class MovementTests : GameTest
{
    /// <summary>
    /// Length one along x, so after one unblocked update the position equals this vector and stays
    /// zero when the step is held.
    /// </summary>
    private static readonly Vector3 Forward = new Vector3(1f, 0f, 0f);

    private static MovementHandler Walker(Unit unit)
    {
        // The handler sits on a child but reads the unit's own data, so timers set on unit.data
        // are the ones it sees.
        MovementHandler handler = Child(unit, "Movement").AddComponent<MovementHandler>();
        handler.data = unit.data;
        unit.data.input.inputDirection = Forward;
        return handler;
    }

    [Fact]
    public void FlagBearerBuffStaysOnTheSafeAndItsRiders()
    {
        Unit byBase = NewUnit("UNIT_SAFE");
        // Each kept unit is matched by a different name: this one only by its base prefab name,
        // the other two by their entity names.
        byBase.unitBlueprint.UnitBase.name = "Safe_1 Prefabs_VB";
        Unit[] kept = { byBase, NewUnit("UNIT_SECRET_SAFE_THROWER"), NewUnit("UNIT_SUBUNITS_SAFERIDER_2") };
        Unit other = NewUnit("UNIT_FARMER");
        // Start is called by hand on every buff, and the farmer's buff is expected to be gone only
        // after the frame ends.
        foreach (Unit unit in new[] { kept[0], kept[1], kept[2], other })
            Child(unit, "Buff").AddComponent<RemoveOnMountedUnit>().Start();
        Time.EndFrame(0f);

        foreach (Unit unit in kept)
            Assert.NotNull(unit.GetComponentInChildren<RemoveOnMountedUnit>());
        Assert.Null(other.GetComponentInChildren<RemoveOnMountedUnit>());
    }

    [Fact]
    public void SafeStaysWhileARiderWaitsAndAnotherUnitStopsOnItsOwnTimer()
    {
        Unit safe = NewUnit("UNIT_SAFE");
        safe.unitBlueprint.UnitBase.name = "Safe_1 Prefabs_VB";
        Unit rider = NewUnit("UNIT_SUBUNITS_SAFERIDER_1");
        // The rider counts only because it is listed in the safe's RiderHolder; the rider has no
        // movement handler of its own.
        safe.gameObject.AddComponent<RiderHolder>().riders.Add(rider.gameObject);
        MovementHandler safeMovement = Walker(safe);
        // While the linked rider waits, the safe does not move. Setting the timer back to 0 lets
        // the next update move it by one Forward.
        Set(rider.data, "dontMoveFor", 1f);
        safeMovement.BatchedFixedUpdate();
        Assert.Equal(Vector3.zero, safe.transform.position);
        Set(rider.data, "dontMoveFor", 0f);
        safeMovement.BatchedFixedUpdate();
        Assert.Equal(Forward, safe.transform.position);

        // A unit that is not a safe is held by its own timer instead, and that update also zeroes
        // its input direction and its private force.
        Unit other = NewUnit("UNIT_BANNER_BEARER");
        MovementHandler otherMovement = Walker(other);
        Set(otherMovement, "force", Forward);
        Set(other.data, "dontMoveFor", 1f);
        otherMovement.BatchedFixedUpdate();
        Assert.Equal(Vector3.zero, other.data.input.inputDirection);
        Assert.Equal(Vector3.zero, Get<Vector3>(otherMovement, "force"));
        Assert.Equal(Vector3.zero, other.transform.position);
    }

    [Fact]
    public void SafeMatchedByEntityNameStaysWhileALinkedHolderWaits()
    {
        // Matched by this entity name alone, since its base prefab keeps the default name; the
        // waiting unit is linked through otherHolders instead of a RiderHolder.
        Unit safe = NewUnit("Bank robbers SAFE");
        MovementHandler movement = Walker(safe);
        Unit carrier = NewUnit("UNIT_CARRIER");
        RigidbodyHolder holder = carrier.gameObject.AddComponent<RigidbodyHolder>();
        holder.data = carrier.data;
        movement.otherHolders.Add(holder);
        Set(carrier.data, "dontMoveFor", 1f);
        movement.BatchedFixedUpdate();
        // The safe's own path skips the update but leaves its input.
        Assert.Equal(Forward, safe.data.input.inputDirection);
        Assert.Equal(Vector3.zero, safe.transform.position);
        Set(carrier.data, "dontMoveFor", 0f);
        movement.BatchedFixedUpdate();
        Assert.Equal(Forward, safe.transform.position);
    }

    [Fact]
    public void StoppedBannerBearerGetsNoInputAndDoesNotDrive()
    {
        // Calls to SetMovementSpeed are ignored while the bearer waits, leaving input at zero and
        // shift false; with the timer at 0 the same call sets the input.
        Unit bearer = NewUnit("UNIT_BANNER_BEARER");
        UnitAPI api = bearer.gameObject.AddComponent<UnitAPI>();
        Set(bearer.data, "dontMoveFor", 1f);
        api.SetMovementSpeed(Forward, true);
        Assert.Equal(Vector3.zero, bearer.data.input.inputDirection);
        Assert.False(bearer.data.input.shift);
        Set(bearer.data, "dontMoveFor", 0f);
        api.SetMovementSpeed(Forward, true);
        Assert.Equal(Forward, bearer.data.input.inputDirection);

        WheelMovementHandler wheels = bearer.gameObject.AddComponent<WheelMovementHandler>();
        // A passenger parented under the bearer stops the wheels while that passenger waits, even
        // though the bearer's own timer is 0.
        Unit passenger = NewUnit("UNIT_PASSENGER", 0, bearer.transform);
        Set(passenger.data, "dontMoveFor", 1f);
        wheels.Update();
        Assert.Equal(Vector3.zero, bearer.transform.position);
        Assert.Equal(Vector3.zero, bearer.data.input.inputDirection);
        Set(passenger.data, "dontMoveFor", 0f);
        // The input is set again because the earlier wheel update left it at zero; only then does
        // the wheel update drive the bearer one Forward.
        api.SetMovementSpeed(Forward, false);
        wheels.Update();
        Assert.Equal(Forward, bearer.transform.position);
    }
}
