// Stand-in for the Unity engine: GameObject, Component and Behaviour.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        // A prefab (from Resources.Load) lives outside the scene: no life cycle, no frames.
        internal bool isPrefab;
        private bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null)
        {
        }

        internal GameObject(string name, Transform parent, bool prefab = false)
        {
            this.name = name;
            tag = "Untagged";
            isPrefab = prefab || (parent != null && parent.gameObject.isPrefab);
            // Every object gets a RectTransform, where new GameObject() in Unity gets a plain
            // Transform.
            var rect = new RectTransform();
            rect.gameObject = this;
            components.Add(rect);
            if (parent != null)
            {
                rect.SetParent(parent, false);
            }
            if (!isPrefab)
            {
                EngineLoop.Register(this);
            }
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag { get; set; }

        public int layer { get; set; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return active && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            var before = Behaviours(this).Where(b => b.gameObject.activeInHierarchy).ToList();
            active = value;
            if (isPrefab)
            {
                return;
            }
            foreach (var b in Behaviours(this))
            {
                bool was = before.Contains(b);
                bool now = b.gameObject.activeInHierarchy;
                if (!was && now)
                {
                    LifeCycle.Activate(b);
                }
                else if (was && !now)
                {
                    LifeCycle.Deactivate(b);
                }
            }
        }

        // Every behaviour on this object and below it.
        internal static IEnumerable<Behaviour> Behaviours(GameObject root)
        {
            foreach (var c in root.components.OfType<Behaviour>().ToList())
            {
                yield return c;
            }
            foreach (Transform child in root.transform.children.ToList())
            {
                foreach (var b in Behaviours(child.gameObject))
                {
                    yield return b;
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            return Prefabs.Add(this, type, fill: false);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        // A component the missing prefab would hold is added on first ask, filled as the prefab would be.
        // A game script this object lacks but an ancestor holds is the ancestor's (Prefabs.HeldAbove).
        public Component GetComponent(Type type)
        {
            // Unity returns null when nothing matches; this stub returns null only for types
            // Prefabs.CanAdd refuses.
            Component found = components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
            if (found == null && Prefabs.CanAdd(type))
            {
                found = Prefabs.HeldAbove(this, type) ?? Prefabs.Add(this, Prefabs.Held(this, type), fill: true);
            }
            return found;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            // When the active search finds nothing, this falls back to GetComponent, so an
            // inactive object can still return its own component, or one added for it, where Unity
            // returns null.
            T found = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
            if (found == null)
            {
                found = GetComponent<T>();
            }
            return found;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeSelf)
            {
                return;
            }
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children)
            {
                Collect(child.gameObject, includeInactive, list);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponents<T>().FirstOrDefault();
                if (found != null)
                {
                    return found;
                }
            }
            // Same fallback: a missing component may come from an ancestor or be added, where
            // Unity returns null.
            return GetComponent<T>();
        }

        public static GameObject FindWithTag(string tag)
        {
            // Any tag string is accepted and an unknown one gives null, unlike Unity, which throws
            // for a tag that is not defined.
            return EngineLoop.SceneObjects().FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindWithTag(tag);
        }

        public static GameObject Find(string name)
        {
            // Matches the whole name only; Unity also reads a name holding '/' as a path through
            // the hierarchy.
            return EngineLoop.SceneObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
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

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public bool CompareTag(string value)
        {
            return gameObject.CompareTag(value);
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && !gameObject.isPrefab)
                {
                    LifeCycle.EnabledChanged(this);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return isEnabled && gameObject.activeInHierarchy; }
        }
    }
}
