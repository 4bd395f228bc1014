// Stand-in for the game's content database (DM) and its faction and unit-roster UI
// (Landfall.TABS): factions, the faction picker, the unit rows and the current game mode.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Landfall.TABS;
using UnityEngine;

namespace DM
{
    /// <summary>The one database; the host adds the factions and unit blueprints it holds.</summary>
    public sealed class ContentDatabase
    {
        private static readonly ContentDatabase TheDatabase = new ContentDatabase();
        public readonly List<Faction> Factions = new List<Faction>();
        public readonly List<UnitBlueprint> UnitBlueprints = new List<UnitBlueprint>();

        public static ContentDatabase Instance()
        {
            return TheDatabase;
        }

        public IEnumerable<Faction> GetAllFactions()
        {
            return Factions;
        }

        public Faction GetFaction(DatabaseID id)
        {
            return Factions.FirstOrDefault(faction => faction.Entity.GUID == id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnitBlueprint GetUnitBlueprint(DatabaseID id)
        {
            return UnitBlueprints.FirstOrDefault(unit => unit.Entity.GUID == id);
        }
    }
}

namespace Landfall.TABS
{
    public class Faction : ScriptableObject
    {
        public DatabaseEntity Entity;
        public UnitBlueprint[] Units;
        public bool IsCustom;
        public bool m_displayFaction;
        private bool m_lockSecrets;

        /// <summary>False when one of the faction's units is incomplete.</summary>
        public bool ValidateFactionUnitPropsAndWeapons()
        {
            return Units.All(unit => unit != null && !unit.HasMissingComponents);
        }
    }

    public class ExpandedFactionUI : MonoBehaviour
    {
        public ExpandedLandfallFactionsGrid LandfallFactionsGrid;

        /// <summary>Spawns a button for each displayed, non-custom faction that has none yet.</summary>
        public void PopulateFactions()
        {
            ExpandedFactionButton[] buttons = LandfallFactionsGrid.GetComponentsInChildren<ExpandedFactionButton>(true);
            foreach (Faction faction in DM.ContentDatabase.Instance().GetAllFactions())
            {
                if (faction.m_displayFaction && !faction.IsCustom && !buttons.Any(button => button.GetFaction() == faction))
                    LandfallFactionsGrid.SpawnFaction(faction, this);
            }
        }
    }

    public class ExpandedLandfallFactionsGrid : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GameObject SpawnFaction(Faction faction, ExpandedFactionUI ui)
        {
            GameObject button = new GameObject(faction.name);
            button.transform.SetParent(transform, false);
            button.AddComponent<ExpandedFactionButton>().m_faction = faction;
            return button;
        }
    }

    public class ExpandedFactionButton : MonoBehaviour
    {
        internal Faction m_faction;

        public Faction GetFaction()
        {
            return m_faction;
        }
    }

    public enum GameModeState
    {
        Campaign,
        Sandbox,
        Arcade
    }

    public static class CampaignPlayerDataHolder
    {
        public static GameModeState CurrentGameModeState;
    }

    public class PlacementUI : MonoBehaviour
    {
        /// <summary>Draws the unit's row; a unit with an unlock key is locked unless secretUnlocked.</summary>
        public UnitButton DrawFactionUnit(UnitBlueprint unit, bool secretUnlocked)
        {
            GameObject row = new GameObject(unit.name);
            row.transform.SetParent(transform, false);
            UnitButton button = row.AddComponent<UnitButton>();
            button.m_unitID = unit.Entity.GUID;
            bool locked = !string.IsNullOrEmpty(unit.Entity.UnlockKey) && !secretUnlocked;
            button.SetUnlocked(!locked, locked);
            return button;
        }
    }

    public class UnitButton : MonoBehaviour
    {
        public bool Unlocked;
        public bool SecretLocked;
        internal DatabaseID m_unitID;

        /// <summary>Shows the state it is given.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetUnlocked(bool unlocked, bool secretLocked)
        {
            Unlocked = unlocked;
            SecretLocked = secretLocked;
        }
    }
}
