// Stand-in for the game's unit types (Landfall.TABS, Landfall.TABS.AI): units and their
// blueprints, database ids, data handlers, rigs, riders, placement squares and the unit API.
using System.Collections.Generic;
using UnityEngine;

namespace Landfall.TABS
{
    public enum Team
    {
        Red,
        Blue
    }

    /// <summary>Compares by value.</summary>
    public struct DatabaseID
    {
        public int m_ID;

        public DatabaseID(int id)
        {
            m_ID = id;
        }

        public static bool operator ==(DatabaseID a, DatabaseID b)
        {
            return a.m_ID == b.m_ID;
        }

        public static bool operator !=(DatabaseID a, DatabaseID b)
        {
            return a.m_ID != b.m_ID;
        }

        public override bool Equals(object other)
        {
            return other is DatabaseID && this == (DatabaseID)other;
        }

        public override int GetHashCode()
        {
            return m_ID;
        }
    }

    public sealed class DatabaseEntity
    {
        public string Name;
        public DatabaseID GUID;
        public string UnlockKey;
    }

    public class UnitBlueprint : ScriptableObject
    {
        public DatabaseEntity Entity;
        public GameObject UnitBase;
        public bool HasMissingComponents;
        public List<Component> MovementComponents;
        public GameObject LeftWeapon;
        public GameObject RightWeapon;
        public UnitBlueprint Mount;
        public UnitBlueprint[] UnitRiders;
        public GameObject[] objectsToSpawnAsChildren;
    }

    public class Unit : MonoBehaviour
    {
        public UnitBlueprint unitBlueprint;
        public Team Team;
        public DataHandler data;
        public float turnSpeed;
        public bool isUnitCopy;
        public GameObject[] spawnedObjects;
        public object RuntimeReference;
        private Component m_unitUI;
        private PlacementSquare m_placementSquare = new PlacementSquare();

        /// <summary>The unit's database entity: its blueprint's.</summary>
        public DatabaseEntity Entity
        {
            get { return unitBlueprint.Entity; }
        }

        public PlacementSquare PlacementSquare
        {
            get { return m_placementSquare; }
        }

        public void Start()
        {
        }

        /// <summary>Shows or hides the unit's health bar.</summary>
        public void SetHealthBarActive(bool active)
        {
            m_unitUI.gameObject.SetActive(active);
        }
    }

    public sealed class PlacementSquare
    {
        public Vector3 Offset;
        private Vector3 m_size = Vector3.one;

        public Vector3 Size
        {
            get { return m_size; }
        }
    }

    public sealed class MovementInput
    {
        public Vector3 inputDirection;
        public bool shift;
    }

    public class DataHandler : MonoBehaviour
    {
        public Unit unit;
        public MovementInput input = new MovementInput();
        public Transform legLeft;
        public Transform legRight;
        public bool Dead;
        private float dontMoveFor;
    }

    public class RigidbodyHolder : MonoBehaviour
    {
        public DataHandler data;
        public Rigidbody[] AllRigs;
    }

    public class RiderHolder : MonoBehaviour
    {
        public List<GameObject> riders = new List<GameObject>();
    }

    public class UnitSpawner : MonoBehaviour
    {
    }
}

namespace Landfall.TABS.AI
{
    public class UnitAPI : MonoBehaviour
    {
        private Unit m_unit;

        public void Start()
        {
            m_unit = GetComponentInParent<Unit>();
        }

        public void SetMovementSpeed(Vector3 inputDirection, bool shift)
        {
            DataHandler data = GetComponentInParent<Unit>().data;
            data.input.inputDirection = inputDirection;
            data.input.shift = shift;
        }
    }
}
