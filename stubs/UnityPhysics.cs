// Stand-in for Unity's physics (UnityEngine): rigidbodies, box-shaped colliders with world bounds,
// joints, Physics.OverlapBox and the batched RaycastCommand.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 velocity;
    }

    /// <summary>Every collider is a box of size around its transform's position plus center.</summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public Bounds bounds
        {
            get { return new Bounds(transform.position + center, size); }
        }
    }

    public class Joint : Component
    {
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public static class Physics
    {
        public const int AllLayers = -1;

        /// <summary>
        /// The enabled colliders of active objects whose bounds meet the box; the box is taken as
        /// the axis-aligned box that holds it in its orientation.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 extents = Abs(orientation * new Vector3(halfExtents.x, 0f, 0f)) +
                Abs(orientation * new Vector3(0f, halfExtents.y, 0f)) +
                Abs(orientation * new Vector3(0f, 0f, halfExtents.z));
            Bounds box = new Bounds(center, extents * 2f);
            List<Collider> hits = new List<Collider>();
            foreach (Collider collider in Resources.FindObjectsOfTypeAll<Collider>())
            {
                if (collider.enabled && collider.gameObject.activeInHierarchy &&
                    !(collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) &&
                    collider.bounds.Intersects(box))
                    hits.Add(collider);
            }

            return hits.ToArray();
        }

        private static Vector3 Abs(Vector3 v)
        {
            return new Vector3(System.Math.Abs(v.x), System.Math.Abs(v.y), System.Math.Abs(v.z));
        }
    }

    public struct RaycastCommand
    {
        public Vector3 from;
        public Vector3 direction;
        public float distance;
        public int layerMask;

        public RaycastCommand(Vector3 from, Vector3 direction, float distance, int layerMask)
        {
            this.from = from;
            this.direction = direction;
            this.distance = distance;
            this.layerMask = layerMask;
        }
    }
}
