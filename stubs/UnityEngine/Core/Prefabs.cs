// Stand-in for the Unity engine: scenes, Resources and Instantiate.
// The scene and prefab files are not in the repo, so an object is built from its component types:
// each serialized Component or GameObject field gets a fresh object on a child named after the field,
// as the editor's references would, and art is a blank placeholder named after its path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Prefabs
    {
        // Every serialized array gets this many elements, since the scene that sets its length is missing:
        // enough for the fixed indexes the scripts read (up to 2) and even, for the loops that fill pairs.
        internal const int ArrayLength = 4;
        private const int MaxDepth = 8;

        private static int building;
        private static readonly List<Behaviour> awaiting = new List<Behaviour>();

        internal static bool CanAdd(Type type)
        {
            return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && !typeof(Transform).IsAssignableFrom(type);
        }

        internal static bool IsArt(Type type)
        {
            return typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)
                && type != typeof(GameObject) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null;
        }

        internal static Object Placeholder(Type type, string name)
        {
            var art = (Object)Activator.CreateInstance(type);
            art.name = name;
            return art;
        }

        // Adds a component; when filled it gets what its prefab would hold. Life cycle runs once the build ends,
        // the objects it holds first, so they are awake before the script that holds them.
        internal static Component Add(GameObject go, Type type, bool fill, int depth = 0)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return go.transform;
            }
            building++;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
                c.gameObject = go;
                go.components.Add(c);
                if (fill)
                {
                    Fill(c, depth);
                }
                if (c is Behaviour b && !go.isPrefab)
                {
                    awaiting.Add(b);
                }
            }
            finally
            {
                building--;
            }
            Wake();
            return c;
        }

        // A game script an ancestor holds: the scene puts each object it references under its holder, where the
        // editor may have placed it beside it, so a script looking for its holder on its parent finds it higher up.
        internal static Component HeldAbove(GameObject go, Type type)
        {
            if (!typeof(MonoBehaviour).IsAssignableFrom(type) || type.Assembly == typeof(MonoBehaviour).Assembly)
            {
                return null;
            }
            for (Transform t = go.transform.parent; t != null; t = t.parent)
            {
                Component c = t.gameObject.components.FirstOrDefault(x => type.IsInstanceOfType(x) && !x.destroyed);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        // What a prefab (or its clone) asked for a script holds: the one subclass named after the prefab if the
        // game has it (a "Boss" prefab asked for a base script holds the "Boss..." one), else the asked type.
        internal static Type Held(GameObject go, Type type)
        {
            string prefab = go.name.Replace("(Clone)", "");
            if ((!go.isPrefab && !go.name.EndsWith("(Clone)")) || prefab.Length == 0)
            {
                return type;
            }
            var named = type.Assembly.GetTypes().Where(t => t != type && type.IsAssignableFrom(t) && CanAdd(t) && t.Name.StartsWith(prefab, StringComparison.Ordinal)).ToList();
            return named.Count == 1 ? named[0] : type;
        }

        private static void Wake()
        {
            if (building > 0)
            {
                return;
            }
            while (awaiting.Count > 0)
            {
                var batch = awaiting.ToList();
                awaiting.Clear();
                foreach (var b in batch)
                {
                    if (!b.destroyed && b.gameObject.activeInHierarchy)
                    {
                        LifeCycle.Activate(b);
                    }
                }
            }
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsNotSerialized)
                    {
                        yield return f;
                    }
                }
            }
        }

        private static void Fill(Component c, int depth)
        {
            if (depth >= MaxDepth || c is Transform)
            {
                return;
            }
            foreach (var f in SerializedFields(c.GetType()))
            {
                Type type = f.FieldType;
                if (type.IsArray)
                {
                    Type element = type.GetElementType();
                    if (!Fillable(element))
                    {
                        continue;
                    }
                    var array = Array.CreateInstance(element, ArrayLength);
                    for (int i = 0; i < ArrayLength; i++)
                    {
                        array.SetValue(Make(c, element, f.Name + "[" + i + "]", depth), i);
                    }
                    f.SetValue(c, array);
                }
                else if (Fillable(type) && f.GetValue(c) == null)
                {
                    f.SetValue(c, Make(c, type, f.Name, depth));
                }
            }
        }

        private static bool Fillable(Type type)
        {
            return type == typeof(GameObject) || typeof(Transform).IsAssignableFrom(type) || CanAdd(type) || IsArt(type);
        }

        private static object Make(Component owner, Type type, string name, int depth)
        {
            if (IsArt(type))
            {
                return Placeholder(type, name);
            }
            // A field named as a prefab refers to a prefab asset, outside the scene.
            var child = name.EndsWith("Prefab") ? new GameObject(name, null, true) : new GameObject(name, owner.transform);
            if (type == typeof(GameObject))
            {
                return child;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return child.transform;
            }
            return Add(child, type, true, depth + 1);
        }

        // Resources.Load: a prefab outside the scene holding the asked component, or a blank placeholder.
        internal static Object Load(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (IsArt(type))
            {
                return Placeholder(type, name);
            }
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return new GameObject(name, null, true);
            }
            if (!typeof(Component).IsAssignableFrom(type))
            {
                return null;
            }
            var prefab = new GameObject(name, null, true);
            return typeof(Transform).IsAssignableFrom(type) ? prefab.transform : Add(prefab, type, true);
        }

        // Instantiate: a new object built from the same component types, in the scene.
        internal static Object Clone(Object original, Transform parent)
        {
            if (original is GameObject go)
            {
                return CloneObject(go, parent);
            }
            if (original is Component c)
            {
                GameObject copy = CloneObject(c.gameObject, parent);
                int index = c.gameObject.components.Where(x => x.GetType() == c.GetType()).ToList().IndexOf(c);
                return copy.components.Where(x => x.GetType() == c.GetType()).ElementAt(index);
            }
            var clone = (Object)Activator.CreateInstance(original.GetType());
            clone.name = original.name;
            return clone;
        }

        private static GameObject CloneObject(GameObject original, Transform parent)
        {
            building++;
            GameObject copy;
            try
            {
                copy = new GameObject(original.name + "(Clone)", null);
                copy.tag = original.tag;
                if (parent != null)
                {
                    copy.transform.SetParent(parent, false);
                }
                foreach (var c in original.components.Skip(1).Where(x => !x.destroyed))
                {
                    Add(copy, c.GetType(), true);
                }
                if (!original.activeSelf)
                {
                    copy.SetActive(false);
                }
            }
            finally
            {
                building--;
            }
            Wake();
            return copy;
        }

        // A scene: its controller, the MonoBehaviour named <scene>Controller, on a root tagged SceneController.
        internal static void BuildScene(string sceneName)
        {
            string typeName = sceneName + "Controller";
            // The game's scripts are in an assembly the player references but may not have loaded yet.
            foreach (var reference in Assembly.GetEntryAssembly().GetReferencedAssemblies())
            {
                Assembly.Load(reference);
            }
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .FirstOrDefault(t => t.Name == typeName && typeof(MonoBehaviour).IsAssignableFrom(t));
            if (type == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no " + typeName);
                return;
            }
            building++;
            try
            {
                var root = new GameObject(sceneName, null);
                root.tag = "SceneController";
                Add(root, type, true);
            }
            finally
            {
                building--;
            }
            Wake();
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return (T)Prefabs.Load(path, typeof(T));
        }

        public static Object Load(string path)
        {
            return Prefabs.Load(path, typeof(GameObject));
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var all = new T[Prefabs.ArrayLength];
            for (int i = 0; i < all.Length; i++)
            {
                all[i] = (T)Prefabs.Load(path + "_" + i, typeof(T));
            }
            return all;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return new ResourceRequest(Load<T>(path));
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset)
        {
            this.asset = asset;
        }

        public Object asset { get; private set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static string pending;
        private static string active = string.Empty;

        // As in Unity, the scene is swapped at the start of the next frame.
        public static void LoadScene(string sceneName)
        {
            pending = sceneName;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            pending = sceneName;
            return new SceneLoad(sceneName);
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = active };
        }

        internal static void LoadPending()
        {
            if (pending == null)
            {
                return;
            }
            string next = pending;
            pending = null;
            EngineLoop.UnloadScene();
            active = next;
            Console.WriteLine("[scene] " + next);
            Prefabs.BuildScene(next);
        }

        private sealed class SceneLoad : AsyncOperation
        {
            private readonly string sceneName;

            internal SceneLoad(string sceneName)
            {
                this.sceneName = sceneName;
            }

            public override bool isDone
            {
                get { return pending != sceneName && active == sceneName; }
            }
        }
    }
}
