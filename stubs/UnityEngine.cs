// Stand-in for Unity's engine core (UnityEngine): objects, GameObjects, components, the transform
// hierarchy, Instantiate and Destroy, Time, Debug and Resources. Unity is not on this machine; this
// keeps only the semantics the plugin relies on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> Live = new List<Object>();
        private static readonly List<Object> PendingDestroy = new List<Object>();
        private static int _nextInstanceId;
        private int _instanceId;
        private bool _destroyed;
        private string _name;

        public Object()
        {
            Register();
        }

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int GetInstanceID()
        {
            return _instanceId;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a._destroyed;
            bool bNull = (object)b == null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>Takes effect at the end of the frame (Time.EndFrame).</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null && !PendingDestroy.Contains(obj))
                PendingDestroy.Add(obj);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            // The copies get no Awake message, unlike Unity, which calls Awake on the components
            // of an instantiated active object. In this stub only AddComponent sends Awake.
            GameObject clone = source.CloneTree(map);
            foreach (Object copy in map.Values)
                RemapReferences(copy, map);
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(null, false);
            clone.transform.SetParent(parent, false);
            return (T)map[original];
        }

        /// <summary>
        /// The rotation is ignored here, unlike Unity, which gives the clone that rotation. Only
        /// the position is set.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = Instantiate(original, null);
            GameObject cloneObject = clone as GameObject ?? ((Component)(Object)clone).gameObject;
            cloneObject.transform.position = position;
            return clone;
        }

        internal Object Copy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.Register();
            return copy;
        }

        internal static T[] FindLive<T>()
        {
            return Live.OfType<T>().ToArray();
        }

        internal static void DestroyPending()
        {
            Object[] pending = PendingDestroy.ToArray();
            PendingDestroy.Clear();
            foreach (Object obj in pending)
                obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            _destroyed = true;
            Live.Remove(this);
        }

        private void Register()
        {
            _instanceId = ++_nextInstanceId;
            _destroyed = false;
            Live.Add(this);
        }

        // Like Unity, a clone's references into the copied hierarchy point at the copies.
        private static void RemapReferences(Object copy, Dictionary<Object, Object> map)
        {
            for (Type type = copy.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Object value;
                    if (typeof(Object).IsAssignableFrom(field.FieldType) && (value = field.GetValue(copy) as Object) != null &&
                        map.TryGetValue(value, out Object replacement))
                        field.SetValue(copy, replacement);
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        private List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            _components.Add(transform);
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                    AddComponent(type);
            }
        }

        public Transform transform { get; private set; }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only the flag changes and no OnEnable or OnDisable is sent, unlike Unity, which sends
        /// them to the object's behaviours when its active state changes.
        /// </summary>
        public void SetActive(bool value)
        {
            _activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            component.SendMessage("Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        public Component GetComponent(string type)
        {
            return _components.FirstOrDefault(component => component.GetType().Name == type);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T component = current.gameObject.GetComponent<T>();
                if (component != null)
                    return component;
            }

            return default(T);
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            GameObject clone = (GameObject)Copy();
            map[this] = clone;
            clone._components = new List<Component>();
            foreach (Component component in _components)
            {
                Component copy = (Component)component.Copy();
                copy.gameObject = clone;
                clone._components.Add(copy);
                map[component] = copy;
            }

            clone.transform = (Transform)map[transform];
            clone.transform.children = new List<Transform>();
            foreach (Transform child in transform.children)
                child.gameObject.CloneTree(map).transform.SetParent(clone.transform, false);
            return clone;
        }

        internal override void DestroyNow()
        {
            if (this == null)
                return;
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.DestroyNow();
            foreach (Component component in _components.ToArray())
                component.DestroyNow();
            transform.SetParent(null, true);
            base.DestroyNow();
        }

        internal void RemoveComponent(Component component)
        {
            _components.Remove(component);
        }

        private void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            found.AddRange(_components.OfType<T>());
            foreach (Transform child in transform.children)
                child.gameObject.CollectInChildren(found, includeInactive);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(string type)
        {
            return gameObject.GetComponent(type);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }

        /// <summary>Runs the named Unity message (Awake, OnDisable, OnDestroy), private or not.</summary>
        internal void SendMessage(string message)
        {
            for (Type type = GetType(); type != typeof(Component); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }

        internal override void DestroyNow()
        {
            if (this == null)
                return;
            // Only OnDestroy is sent, unlike Unity, which first sends OnDisable to an enabled
            // behaviour on an active object.
            SendMessage("OnDestroy");
            if (!(this is Transform))
                gameObject.RemoveComponent(this);
            base.DestroyNow();
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform root
        {
            get { return parent == null ? this : parent.root; }
        }

        public Vector3 position
        {
            // Positions here just add up the parents' local offsets. Rotation and localScale play
            // no part, unlike Unity's transform.
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            if (parent != null)
                parent.children.Remove(this);
            parent = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            if (worldPositionStays)
                position = world;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            // This is a plain subtraction, unlike Unity, which also undoes the transform's
            // rotation and scale.
            return point - position;
        }
    }

    /// <summary>A UI rectangle; its size is sizeDelta and its position is relative to its anchor.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; }

        public Vector2 anchoredPosition
        {
            // The offset is measured from anchorMin alone, unlike Unity, which uses a point
            // between anchorMin and anchorMax set by the pivot when the two differ.
            get { return localPosition - AnchorPoint(); }
            set { localPosition = (Vector3)value + AnchorPoint(); }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // sizeDelta is taken as the whole size, unlike Unity, where stretched anchors add part
            // of the parent's size. Rotation and scale are ignored.
            Vector3 min = position - new Vector3(pivot.x * sizeDelta.x, pivot.y * sizeDelta.y, 0f);
            fourCornersArray[0] = min;
            fourCornersArray[1] = min + new Vector3(0f, sizeDelta.y, 0f);
            fourCornersArray[2] = min + new Vector3(sizeDelta.x, sizeDelta.y, 0f);
            fourCornersArray[3] = min + new Vector3(sizeDelta.x, 0f, 0f);
        }

        // The anchor's place in the parent's rectangle, measured from the parent's pivot.
        private Vector3 AnchorPoint()
        {
            RectTransform rectParent = parent as RectTransform;
            if (rectParent == null)
                return Vector3.zero;
            return new Vector3((anchorMin.x - rectParent.pivot.x) * rectParent.sizeDelta.x,
                (anchorMin.y - rectParent.pivot.y) * rectParent.sizeDelta.y, 0f);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        /// <summary>Turning a behaviour off sends it OnDisable, as Unity does.</summary>
        public bool enabled
        {
            get { return _enabled; }
            // Switching on sends no OnEnable, and switching off sends OnDisable even on an
            // inactive object. Unity sends OnEnable to a behaviour on an active object and skips
            // OnDisable on an inactive one.
            set
            {
                if (_enabled && !value)
                    SendMessage("OnDisable");
                _enabled = value;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
    }

    public static class Time
    {
        public static float time { get; private set; }

        /// <summary>Host side: ends a frame, advancing time and carrying out the pending destroys.</summary>
        public static void EndFrame(float deltaTime)
        {
            time += deltaTime;
            Object.DestroyPending();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.FindLive<T>();
        }
    }
}
