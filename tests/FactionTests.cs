/*
 * Checks how the expanded faction picker, the content database, faction validation and the
 * placement UI handle the WIP, Subunits, custom and AddFaction entries. NewFaction builds a
 * faction with a database entity and adds it to ContentDatabase unless told not to. WipUnit gives
 * a blueprint's base prefab a Unit with a chosen placement square. Picker builds a faction UI
 * whose grid is a child object. Each test builds its own objects, calls the code under test, then
 * reads the result back through Buttons, the database lookups or the returned button.
 */
using System.Linq;
using DM;
using Landfall.TABS;
using UnityEngine;
using Xunit;

public class FactionTests : GameTest
{
    /// <summary>
    /// With inDatabase false the faction stays out of ContentDatabase's Factions list, so a test
    /// can check that it is still found or shown. The entity name is FACTION_ plus the upper-cased
    /// name, so "WIP" gives FACTION_WIP.
    /// </summary>
    private static Faction NewFaction(string name, int id, bool inDatabase = true, params UnitBlueprint[] units)
    {
        Faction faction = new Faction { name = name, Units = units, Entity = new DatabaseEntity { Name = "FACTION_" + name.ToUpperInvariant(), GUID = new DatabaseID(id) } };
        if (inDatabase)
            ContentDatabase.Instance().Factions.Add(faction);
        return faction;
    }

    /// <summary>A blueprint whose base prefab has a Unit, with a placement square of the given size.</summary>
    private static UnitBlueprint WipUnit(string entityName, int id, Vector3 squareSize)
    {
        UnitBlueprint blueprint = Blueprint(entityName, id);
        // PlacementSquare.Size has only a getter, so the size is written into the private m_size
        // field by name.
        Set(blueprint.UnitBase.AddComponent<Unit>().PlacementSquare, "m_size", squareSize);
        return blueprint;
    }

    private static ExpandedFactionUI Picker()
    {
        ExpandedFactionUI ui = new GameObject("FactionUI").AddComponent<ExpandedFactionUI>();
        ui.LandfallFactionsGrid = Child(ui, "Grid").AddComponent<ExpandedLandfallFactionsGrid>();
        return ui;
    }

    private static string[] Buttons(ExpandedFactionUI ui)
    {
        // Passing true counts inactive buttons too, and the names are sorted so the asserts do not
        // depend on the order the buttons were spawned in.
        return ui.LandfallFactionsGrid.GetComponentsInChildren<ExpandedFactionButton>(true).Select(button => button.GetFaction().name).OrderBy(name => name).ToArray();
    }

    [Fact]
    public void PickerShowsTheHiddenSubunitsAndWipFactionsOnce()
    {
        // Only Medieval starts out displayed. PopulateFactions runs twice so that the assert shows
        // a second call adds no duplicate buttons.
        NewFaction("Medieval", 1).m_displayFaction = true;
        NewFaction("Subunits", 2);
        Faction wip = NewFaction("WIP", 3);
        ExpandedFactionUI ui = Picker();
        ui.PopulateFactions();
        ui.PopulateFactions();
        Assert.Equal(new[] { "Medieval", "Subunits", "WIP" }, Buttons(ui));
        Assert.True(wip.m_displayFaction);
        Assert.True(Get<bool>(wip, "m_lockSecrets"));
    }

    [Fact]
    public void PickerTakesLoadedFactionsButNoCustomWip()
    {
        // Subunits is kept out of the database list yet is expected to get a button. The custom
        // WIP faction, whose only unit has missing components, is expected to get none.
        NewFaction("Subunits", 2, false);
        Faction custom = NewFaction("WIP", 3, true, WipUnit("UNIT_WIP_BEAR", 31, Vector3.one));
        custom.IsCustom = true;
        custom.Units[0].HasMissingComponents = true;
        ExpandedFactionUI ui = Picker();
        ui.PopulateFactions();
        Assert.Equal(new[] { "Subunits" }, Buttons(ui));
        Assert.False(custom.ValidateFactionUnitPropsAndWeapons());
    }

    [Fact]
    public void AddFactionEntryGetsNoButton()
    {
        ExpandedFactionUI ui = Picker();
        Assert.Null(ui.LandfallFactionsGrid.SpawnFaction(NewFaction("AddFaction", 4), ui));
        Assert.Empty(Buttons(ui));
    }

    [Fact]
    public void WipFactionAndUnitsResolveFromTheDatabase()
    {
        UnitBlueprint minigun = WipUnit("UNIT_WIP_MINIGUN", 11, new Vector3(0.5f, 3f, 0.8f));
        UnitBlueprint elementalist = WipUnit("UNIT_WIP_FIRE_ELEMENTALIST", 12, new Vector3(0.5f, 3f, 0.8f));
        Faction wip = NewFaction("WIP", 10, false, minigun, elementalist);
        Assert.Same(wip, ContentDatabase.Instance().GetFaction(new DatabaseID(10)));
        Assert.Same(minigun, ContentDatabase.Instance().GetUnitBlueprint(new DatabaseID(11)));
        // Assert.Equal compares exactly per component, so the resized square must come back as
        // exactly (1.2, 3, 1.2), with the height of 3 kept.
        Assert.Equal(new Vector3(1.2f, 3f, 1.2f), minigun.UnitBase.GetComponent<Unit>().PlacementSquare.Size);
        // A WIP unit that is not one of the eight small ones keeps its square.
        Assert.Equal(new Vector3(0.5f, 3f, 0.8f), elementalist.UnitBase.GetComponent<Unit>().PlacementSquare.Size);
    }

    [Fact]
    public void WipFactionPassesValidation()
    {
        UnitBlueprint incomplete = WipUnit("UNIT_WIP_BEAR", 21, Vector3.one);
        incomplete.HasMissingComponents = true;
        // The same incomplete unit passes under the name WIP and fails under Legacy, so the result
        // depends on the faction and not only on the unit.
        Assert.True(NewFaction("WIP", 20, true, incomplete).ValidateFactionUnitPropsAndWeapons());
        Assert.False(NewFaction("Legacy", 22, true, incomplete).ValidateFactionUnitPropsAndWeapons());
    }

    [Fact]
    public void CompleteWipUnitsShowUnlockedOutsideArcade()
    {
        UnitBlueprint complete = WipUnit("UNIT_WIP_CENTAUR", 41, Vector3.one);
        UnitBlueprint incomplete = WipUnit("UNIT_WIP_BEAR", 42, Vector3.one);
        complete.Entity.UnlockKey = incomplete.Entity.UnlockKey = "SECRET_WIP";
        incomplete.HasMissingComponents = true;
        NewFaction("WIP", 40, false, complete, incomplete);
        PlacementUI placement = new GameObject("PlacementUI").AddComponent<PlacementUI>();

        // Outside Arcade, the complete WIP unit is expected to be drawn unlocked and not
        // secret-locked despite its SECRET_WIP unlock key, while the incomplete one stays locked.
        UnitButton button = placement.DrawFactionUnit(complete, false);
        Assert.True(button.Unlocked);
        Assert.False(button.SecretLocked);
        Assert.False(placement.DrawFactionUnit(incomplete, true).Unlocked);
        // The game mode state is static, so it is set back to Campaign in finally, which keeps the
        // other tests from seeing Arcade. In Arcade, the complete unit's result depends on the
        // second argument of DrawFactionUnit.
        CampaignPlayerDataHolder.CurrentGameModeState = GameModeState.Arcade;
        try
        {
            Assert.False(placement.DrawFactionUnit(complete, false).Unlocked);
            Assert.True(placement.DrawFactionUnit(complete, true).Unlocked);
        }
        finally
        {
            CampaignPlayerDataHolder.CurrentGameModeState = GameModeState.Campaign;
        }
    }
}
