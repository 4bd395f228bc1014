// Stand-in for the game's effect, damage, projectile and scene types (Landfall.TABS, SCPE and
// TABSSceneManager): targetable effects, team holders, explosions, health and conditional events,
// the raycast trail, the fog renderer and the active scene.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Landfall.TABS
{
    public class UnitEffectBase : MonoBehaviour
    {
        public float damageMultiplier = 1f;
        public int pingCount;
        public int doEffectCount;

        /// <summary>The effect of that prefab already on the target's unit, or null.</summary>
        public static UnitEffectBase AddEffectToTarget(GameObject target, UnitEffectBase effectPrefab)
        {
            foreach (UnitEffectBase effect in target.transform.root.GetComponentsInChildren<UnitEffectBase>())
            {
                if (effect.name == effectPrefab.name + "(Clone)")
                    return effect;
            }

            return null;
        }

        public void Ping()
        {
            pingCount++;
        }

        public void DoEffect()
        {
            doEffectCount++;
        }
    }

    public class AddTargetableEffect : MonoBehaviour
    {
        public UnitEffectBase EffectPrefab;
        public float damageMultiplier = 1f;
        private Unit unit;
        private TeamHolder rootTeamHolder;

        /// <summary>Pings the target's effect of this prefab, or spawns one under the target's root.</summary>
        public void DoEffect(Transform startPoint, Transform target)
        {
            UnitEffectBase existing = UnitEffectBase.AddEffectToTarget(target.gameObject, EffectPrefab);
            if (existing != null)
            {
                existing.Ping();
                return;
            }

            UnitEffectBase effect = Instantiate(EffectPrefab, target.root);
            effect.damageMultiplier = damageMultiplier;
            effect.DoEffect();
        }
    }

    public class TeamHolder : MonoBehaviour
    {
        public Team team;
        public GameObject spawner;

        public static void GetTeamRelevantComponents(Transform root, ref Unit unit, ref TeamHolder teamHolder)
        {
            unit = root.GetComponentInChildren<Unit>();
            teamHolder = root.GetComponentInChildren<TeamHolder>();
        }

        public static TeamHolder AddTeamHolder(GameObject target, Unit unit, TeamHolder teamHolder)
        {
            TeamHolder added = target.AddComponent<TeamHolder>();
            added.spawner = unit.gameObject;
            added.team = unit.Team;
            return added;
        }
    }

    public class Explosion : MonoBehaviour
    {
        public bool ignoreTeamMates;
        public bool onlyTeamMates;
        private Team team;
        private TeamHolder teamHolder;
        private Unit ownUnit;

        public void Start()
        {
        }

        public void Explode()
        {
        }
    }

    public class HealthHandler : MonoBehaviour
    {
        public float health = 100f;
        private Unit unit;

        private void Awake()
        {
            unit = GetComponentInParent<Unit>();
        }

        /// <summary>Changes health and tells each conditional event under the unit's root.</summary>
        public void TakeDamage(float damage, Vector3 direction)
        {
            health -= damage;
            foreach (ConditionalEvent conditionalEvent in unit.transform.root.GetComponentsInChildren<ConditionalEvent>())
                conditionalEvent.OnUnitDamaged(damage);
        }
    }

    public class ConditionalEvent : MonoBehaviour
    {
        public Action onEvent;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnUnitDamaged(float damage)
        {
            if (onEvent != null)
                onEvent();
        }
    }

    public class RaycastTrail : MonoBehaviour
    {
        /// <summary>The batch of casts; Check fills its first element.</summary>
        public RaycastCommand[] commands = new RaycastCommand[1];
        private Vector3 deltaPos;
        private Vector3 lastPosition;

        public void Check()
        {
            deltaPos = transform.position - lastPosition;
            commands[0] = new RaycastCommand(lastPosition, deltaPos, deltaPos.magnitude, Physics.AllLayers);
            lastPosition = transform.position;
        }
    }
}

namespace SCPE
{
    public sealed class FogRenderer
    {
        public int renderCount;

        /// <summary>Draws the fog: counts the render.</summary>
        public void Render()
        {
            renderCount++;
        }
    }
}

public static class TABSSceneManager
{
    public const string MainMenuScene = "MainMenu";

    /// <summary>The active scene; the host sets it when it loads one.</summary>
    public static string ActiveScene { get; set; }

    public static bool IsInMainMenuScene()
    {
        return ActiveScene == MainMenuScene;
    }
}
