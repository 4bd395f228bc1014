/*
 * Tests placement and removal of units through a brush, with a BaseGameMode registered so that the
 * game mode's team layouts record placed units. Prefab builds a base that is ready for placement
 * and has one solid box collider, and Lift places it at Ground and returns how far it was raised.
 * The tests check when crows and clams are raised, that the celestial set-up diagnostic is logged
 * once per team, that a celestial is removed from layouts, the team system and the scene, and that
 * the removal counter behaves, and that one mammoth cannot overlap another.
 */
using System.Linq;
using Landfall.TABS;
using Landfall.TABS.AI;
using Landfall.TABS.AI.Systems;
using Landfall.TABS.GameMode;
using Landfall.TABS.UnitPlacement;
using Unity.Entities;
using UnityEngine;
using Xunit;

public class PlacementTests : GameTest
{
    /// <summary>
    /// Placement height 10, which Lift subtracts, so the result is only the extra lift applied on
    /// placement.
    /// </summary>
    private static readonly Vector3 Ground = new Vector3(0f, 10f, 0f);
    private readonly BrushBehaviourBase _brush;
    private readonly TeamLayouts _layouts;

    public PlacementTests()
    {
        // The service is registered before the brush is built so that placement can reach the game
        // mode; its layouts are kept to check which units a team holds.
        GameModeService service = new GameModeService { CurrentGameMode = new BaseGameMode() };
        ServiceLocator.RegisterService(service);
        _layouts = service.CurrentGameMode.TeamLayouts;
        _brush = new GameObject("Brush").AddComponent<BrushBehaviourBase>();
        _brush.UnitPlacementBrush = _brush.gameObject.AddComponent<UnitPlacementBrush>();
    }

    /// <summary>A blueprint whose base prefab has a Unit and a solid box collider from bottom up.</summary>
    private static UnitBlueprint Prefab(string entityName, float bottom, float size = 1f)
    {
        GameObject unitBase = new GameObject(entityName + "_Base");
        unitBase.AddComponent<Unit>();
        unitBase.AddComponent<UnitAPI>();
        unitBase.AddComponent<GameObjectEntity>();
        Collider body = unitBase.AddComponent<Collider>();
        // For example, bottom -0.8 and size 1 put the centre at y -0.3, so the box spans -0.8 to
        // 0.2 below and above the placement point.
        body.center = new Vector3(0f, bottom + size / 2f, 0f);
        body.size = Vector3.one * size;
        return Blueprint(entityName, 0, unitBase);
    }

    private float Lift(UnitBlueprint blueprint)
    {
        // For a crow whose box starts 0.8 below its pivot the test expects 0.815, which is 0.8
        // plus 0.015.
        return _brush.Place(blueprint, Ground, Quaternion.identity, Team.Red).transform.position.y - Ground.y;
    }

    [Fact]
    public void PlacedCrowsAndClamsStandOnTheGround()
    {
        UnitBlueprint clam = Prefab("UNIT_SHELLFISH", -0.8f);
        // The clam is matched by its base prefab name, because its entity name is not a crow one;
        // it is raised the same 0.815.
        clam.UnitBase.name = "Clams_Prefab";
        Assert.Equal(0.815f, Lift(Prefab("UNIT_SUBUNITS_CROW", -0.8f)), 4);
        Assert.Equal(0.815f, Lift(clam), 4);
    }

    [Fact]
    public void SummonedOrFarSunkCrowsAreNotMovedAndTriggersDoNotCount()
    {
        UnitBlueprint spawner = Prefab("UNIT_SUBUNITS_CROW", -0.8f);
        // A crow whose base holds a UnitSpawner, a summoned crow, and a crow sunk 2 instead of 0.8
        // are all left at the placement height.
        Child(spawner.UnitBase.transform, "Spawner").AddComponent<UnitSpawner>();
        Assert.Equal(0f, Lift(spawner));
        Assert.Equal(0f, Lift(Prefab("UNIT_SUBUNITS_CROW_SUMMON", -0.8f)));
        Assert.Equal(0f, Lift(Prefab("UNIT_SUBUNITS_CROW", -2f)));

        UnitBlueprint trigger = Prefab("UNIT_SUBUNITS_CROW", -0.8f);
        // A trigger reaching down to -5 must not change the lift, which still comes from the solid
        // box alone.
        Collider sensor = Child(trigger.UnitBase.transform, "Sensor").AddComponent<Collider>();
        sensor.isTrigger = true;
        sensor.center = new Vector3(0f, -5f, 0f);
        Assert.Equal(0.815f, Lift(trigger), 4);
    }

    [Fact]
    public void WipCelestialSetUpIsLoggedOncePerTeam()
    {
        UnitBlueprint celestial = Prefab("UNIT_WIP_CELESTIAL", 0f);
        // Two red placements and one blue one. The log is captured only around the Start calls, so
        // each team's diagnostic line reports that team's layout size, 2 for red and 1 for blue.
        Unit[] units = { _brush.Place(celestial, Ground, Quaternion.identity, Team.Red), _brush.Place(celestial, Ground, Quaternion.identity, Team.Red), _brush.Place(celestial, Ground, Quaternion.identity, Team.Blue) };
        string[] lines = CaptureLog(() =>
        {
            foreach (Unit unit in units)
                unit.GetComponent<UnitAPI>().Start();
        }).Split('\n').Where(line => line.Contains("WIP celestial diagnostic")).ToArray();
        Assert.Equal(2, lines.Length);
        Assert.Contains("team=Red, layoutCount=2", lines[0]);
        Assert.Contains("team=Blue, layoutCount=1", lines[1]);
    }

    [Fact]
    public void WipCelestialIsRemovedOnceOnly()
    {
        UnitPlacementBrush brush = _brush.UnitPlacementBrush;
        Unit celestial = _brush.Place(Prefab("UNIT_WIP_CELESTIAL", 0f), Ground, Quaternion.identity, Team.Red);
        // Removing the same celestial twice counts once. The knight counts both times, so the
        // total is 1 + 2 = 3.
        brush.RemoveUnitInternal(celestial);
        brush.RemoveUnitInternal(celestial);
        Assert.Equal(1, brush.removedUnits);
        Unit knight = _brush.Place(Prefab("UNIT_KNIGHT", 0f), Ground, Quaternion.identity, Team.Red);
        brush.RemoveUnitInternal(knight);
        brush.RemoveUnitInternal(knight);
        Assert.Equal(3, brush.removedUnits);
    }

    [Fact]
    public void WipCelestialIsRemovedSafely()
    {
        Unit celestial = _brush.Place(Prefab("UNIT_WIP_CELESTIAL", 0f), Ground, Quaternion.identity, Team.Red);
        // A fresh ECS world in which entity 7 is registered as red, so removing the unit must also
        // take it out of the team system.
        World.Active = new World();
        TeamSystem teamSystem = World.Active.CreateManager<TeamSystem>();
        Entity entity = new Entity { Index = 7 };
        celestial.GetComponent<GameObjectEntity>().Entity = entity;
        teamSystem.GetTeamEntities(Team.Red).Add(entity);
        GameObject beam = new GameObject("Beam");
        // The spawned beam is expected to be destroyed together with the celestial.
        celestial.spawnedObjects = new[] { beam };

        _brush.Remove(celestial, Team.Red);
        // Destruction takes effect at the end of the frame, and only then do the unit and the beam
        // compare equal to null.
        Time.EndFrame(0f);
        Assert.Empty(_layouts.GetTeamLayout(Team.Red));
        Assert.Empty(teamSystem.GetTeamEntities(Team.Red));
        Assert.True(celestial == null && beam == null);
        // The celestial's removal leaves the brush counter at 0, while the plain knight removal
        // afterwards raises it to 1.
        Assert.Equal(0, _brush.UnitPlacementBrush.removedUnits);

        Unit knight = _brush.Place(Prefab("UNIT_KNIGHT", 0f), Ground, Quaternion.identity, Team.Red);
        _brush.Remove(knight, Team.Red);
        Assert.Equal(1, _brush.UnitPlacementBrush.removedUnits);
        Assert.Empty(_layouts.GetTeamLayout(Team.Red));
    }

    [Fact]
    public void WipMammothCannotBePlacedOntoAnother()
    {
        UnitBlueprint mammoth = Prefab("UNIT_WIP_MAMMOTH_TANK", 0f, 4f);
        // The placement square is set through its private field to 4 wide and 4 deep, larger than
        // a knight's default.
        Set(mammoth.UnitBase.GetComponent<Unit>().PlacementSquare, "m_size", new Vector3(4f, 2f, 4f));
        _brush.Place(mammoth, Vector3.zero, Quaternion.identity, Team.Red);
        _brush.Place(Prefab("UNIT_KNIGHT", 0f), new Vector3(50f, 0f, 0f), Quaternion.identity, Team.Red);
        // At x 2 the new mammoth is closer than its 4-wide square allows to the one at the origin.
        // At x 51 it is beside only the knight and may be placed.
        Assert.False(_brush.CanPlace(mammoth, new Vector3(2f, 0f, 0f), Quaternion.identity));
        Assert.True(_brush.CanPlace(mammoth, new Vector3(51f, 0f, 0f), Quaternion.identity));
        Assert.True(_brush.CanPlace(mammoth, new Vector3(200f, 0f, 0f), Quaternion.identity));
    }
}
