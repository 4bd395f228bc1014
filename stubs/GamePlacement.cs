// Stand-in for the game's unit placement (Landfall.TABS.UnitPlacement), game mode and team layouts
// (Landfall.TABS.GameMode), service locator (Landfall.TABS) and team system
// (Landfall.TABS.AI.Systems).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Landfall.TABS.GameMode;
using Unity.Entities;
using UnityEngine;

namespace Landfall.TABS
{
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

        /// <summary>Host side: registers the service that GetService returns.</summary>
        public static void RegisterService<T>(T service) where T : class
        {
            Services[typeof(T)] = service;
        }

        public static T GetService<T>() where T : class
        {
            object service;
            return Services.TryGetValue(typeof(T), out service) ? (T)service : null;
        }
    }
}

namespace Landfall.TABS.GameMode
{
    public class GameModeService
    {
        public BaseGameMode CurrentGameMode;
    }

    public class BaseGameMode
    {
        public TeamLayouts TeamLayouts = new TeamLayouts();
    }

    /// <summary>Each team's placed units, by their runtime references.</summary>
    public class TeamLayouts
    {
        private readonly Dictionary<Team, List<object>> m_layouts = new Dictionary<Team, List<object>>();

        public List<object> GetTeamLayout(Team team)
        {
            List<object> layout;
            if (!m_layouts.TryGetValue(team, out layout))
                m_layouts[team] = layout = new List<object>();
            return layout;
        }

        public void RemoveUnitFromLayout(Team team, object runtimeReference)
        {
            GetTeamLayout(team).Remove(runtimeReference);
        }
    }
}

namespace Landfall.TABS.AI.Systems
{
    /// <summary>Holds each team's entities.</summary>
    public class TeamSystem
    {
        private readonly Dictionary<Team, List<Entity>> m_teams = new Dictionary<Team, List<Entity>>();

        public List<Entity> GetTeamEntities(Team team)
        {
            List<Entity> entities;
            if (!m_teams.TryGetValue(team, out entities))
                m_teams[team] = entities = new List<Entity>();
            return entities;
        }

        public void RemoveEntity(Entity entity, Team team, Unit unit)
        {
            GetTeamEntities(team).Remove(entity);
        }
    }
}

namespace Landfall.TABS.UnitPlacement
{
    public class UnitPlacementBrush : MonoBehaviour
    {
        public int removedUnits;

        public GameModeService GameModeService
        {
            get { return ServiceLocator.GetService<GameModeService>(); }
        }

        /// <summary>Takes the unit out of its team layout and destroys it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveUnitInternal(Unit unit)
        {
            GameModeService.CurrentGameMode.TeamLayouts.RemoveUnitFromLayout(unit.Team, unit.RuntimeReference);
            Destroy(unit.gameObject);
            removedUnits++;
        }
    }

    public class BrushBehaviourBase : MonoBehaviour
    {
        public UnitPlacementBrush UnitPlacementBrush;

        /// <summary>Places the blueprint's unit at pos into the team's layout; null when nothing is placed.</summary>
        public Unit Place(UnitBlueprint unit, Vector3 pos, Quaternion rotation, Team team)
        {
            if (unit.UnitBase == null)
                return null;
            Unit placed = Instantiate(unit.UnitBase, pos, rotation).GetComponent<Unit>();
            placed.unitBlueprint = unit;
            placed.Team = team;
            placed.RuntimeReference = new object();
            UnitPlacementBrush.GameModeService.CurrentGameMode.TeamLayouts.GetTeamLayout(team).Add(placed.RuntimeReference);
            return placed;
        }

        public void Remove(Unit unit, Team team)
        {
            UnitPlacementBrush.RemoveUnitInternal(unit);
        }

        /// <summary>The plain brush may place anywhere.</summary>
        public bool CanPlace(UnitBlueprint unitToSpawn, Vector3 position, Quaternion rotation)
        {
            return true;
        }
    }
}
