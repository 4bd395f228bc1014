// Stand-in for the game's movement and force types (Landfall.TABS): movement handlers, the
// mounted-unit buff remover, the dodge move and the damage-over-time effect. Each moves the unit
// or its rigs plainly, so that a skipped or changed call shows.
using System.Collections.Generic;
using UnityEngine;

namespace Landfall.TABS
{
    public class MovementHandler : MonoBehaviour
    {
        public DataHandler data;
        public List<RigidbodyHolder> otherHolders = new List<RigidbodyHolder>();
        private Vector3 force;

        /// <summary>Turns the unit's input into its force and moves the unit by it.</summary>
        public void BatchedFixedUpdate()
        {
            force = data.input.inputDirection;
            data.unit.transform.position += force;
        }
    }

    public class WheelMovementHandler : MonoBehaviour
    {
        /// <summary>Drives the unit by its input.</summary>
        public void Update()
        {
            Unit unit = GetComponentInParent<Unit>();
            unit.transform.position += unit.data.input.inputDirection;
        }
    }

    public class RemoveOnMountedUnit : MonoBehaviour
    {
        public void Start()
        {
            Destroy(gameObject);
        }
    }

    public class DodgeMove : MonoBehaviour
    {
        public Vector3 force;
        private bool divideForceByMass = true;

        /// <summary>Pushes each of the unit's rigs by the force, divided by its mass where set.</summary>
        public void DoMove()
        {
            foreach (Rigidbody rig in GetComponentInParent<Unit>().GetComponentInChildren<RigidbodyHolder>().AllRigs)
                rig.velocity += divideForceByMass ? force / rig.mass : force;
        }
    }

    public class DamageOverTimeEffect : MonoBehaviour
    {
        public float forcePerStack;

        /// <summary>Pushes each of the unit's rigs up by forcePerStack.</summary>
        public void Update()
        {
            foreach (Rigidbody rig in GetComponentInParent<Unit>().GetComponentInChildren<RigidbodyHolder>().AllRigs)
                rig.velocity += Vector3.up * forcePerStack;
        }
    }
}
