// Stand-in for Unity's entity system (Unity.Entities): the active World and its managers, and the
// GameObjectEntity component that names a GameObject's entity. The plugin reaches these by name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Entities
{
    public struct Entity
    {
        public int Index;
    }

    public sealed class World
    {
        private readonly Dictionary<Type, object> _managers = new Dictionary<Type, object>();

        public static World Active { get; set; }

        public T CreateManager<T>() where T : new()
        {
            T manager = new T();
            _managers[typeof(T)] = manager;
            return manager;
        }

        public T GetExistingManager<T>() where T : class
        {
            object manager;
            return _managers.TryGetValue(typeof(T), out manager) ? (T)manager : null;
        }
    }

    public sealed class GameObjectEntity : MonoBehaviour
    {
        public Entity Entity { get; set; }
    }
}
