// Stand-in for the Unity engine: the player loop, its clock and the application.
// EngineLoop is the stand-in's own entry point: the host example (and nothing in the game) drives it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Object> toDestroy = new List<Object>();
        private static string dataPath;

        // Everything the device keeps (PlayerPrefs, caches, external storage) lives under this folder.
        public static string DataPath
        {
            get
            {
                if (dataPath == null)
                {
                    dataPath = Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "unity-data");
                }
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set { dataPath = value; }
        }

        public static int Frame { get; private set; }

        public static bool QuitRequested { get; internal set; }

        public static bool Paused { get; private set; }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(go => !go.destroyed).ToList();
        }

        // Active MonoBehaviours of the scene, for the host's taps.
        public static IEnumerable<MonoBehaviour> ActiveBehaviours()
        {
            return SceneObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<MonoBehaviour>())
                .Where(b => b.enabled && !b.destroyed).ToList();
        }

        public static IEnumerable<GameObject> ActiveObjects()
        {
            return SceneObjects().Where(go => go.activeInHierarchy).ToList();
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !toDestroy.Contains(obj))
            {
                toDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (var c in go.components.ToList())
                {
                    DestroyComponent(c);
                }
                go.transform.SetParent(null, false);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c && !(obj is Transform))
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && !c.gameObject.isPrefab)
            {
                if (mb.gameObject.activeInHierarchy && mb.enabled && mb.awoken)
                {
                    LifeCycle.Send(mb, "OnDisable");
                }
                mb.StopAllCoroutines();
                if (mb.awoken)
                {
                    LifeCycle.Send(mb, "OnDestroy");
                }
            }
            c.destroyed = true;
        }

        // One frame: a pending scene load, Start, Update, coroutines, LateUpdate, then the destroyed objects go.
        public static void Step()
        {
            Frame++;
            // The step is a fixed 1/targetFrameRate, or 1/30 while that is zero or below, not the
            // measured frame time Unity reports; at 60 it is about 0.0167 s however long the frame
            // took.
            float delta = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
            Time.deltaTime = delta;
            Time.time += delta;
            Time.frameCount = Frame;

            SceneManager.LoadPending();

            // Unity does not promise an order of Start among objects; as observed, the objects added last start first
            // (a child before its parent), each object's components in their order.
            var starting = SceneObjects().Where(go => go.activeInHierarchy).Reverse()
                .SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.enabled && !b.destroyed && !b.started).ToList();
            foreach (var b in starting)
            {
                if (!b.destroyed && b.isActiveAndEnabled && !b.started)
                {
                    b.started = true;
                    LifeCycle.Send(b, "Start");
                }
            }
            foreach (var b in ActiveBehaviours())
            {
                if (b.started && b.isActiveAndEnabled)
                {
                    LifeCycle.Send(b, "Update");
                }
            }
            foreach (var b in SceneObjects().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList())
            {
                b.coroutines.RemoveAll(c => c.finished);
                foreach (var c in b.coroutines.ToList())
                {
                    if (!c.finished && (c.waiting == null || !c.waiting()))
                    {
                        c.Advance();
                    }
                }
            }
            foreach (var b in ActiveBehaviours())
            {
                if (b.started && b.isActiveAndEnabled)
                {
                    LifeCycle.Send(b, "LateUpdate");
                }
            }
            while (toDestroy.Count > 0)
            {
                var batch = toDestroy.ToList();
                toDestroy.Clear();
                foreach (var obj in batch)
                {
                    DestroyNow(obj);
                }
            }
            Input.EndFrame();
        }

        // Runs frames for the given game time; in real time each frame waits for its turn.
        public static void Run(float seconds, bool realTime)
        {
            float end = Time.time + seconds;
            var clock = Stopwatch.StartNew();
            int frames = 0;
            while (Time.time < end && !QuitRequested)
            {
                Step();
                frames++;
                if (realTime)
                {
                    double due = frames * (double)Time.deltaTime * 1000.0;
                    double wait = due - clock.Elapsed.TotalMilliseconds;
                    if (wait > 0)
                    {
                        Thread.Sleep((int)wait);
                    }
                }
            }
        }

        // The app goes to the background and back: OnApplicationPause on every behaviour.
        public static void Pause(bool paused)
        {
            Paused = paused;
            foreach (var b in ActiveBehaviours())
            {
                LifeCycle.Send(b, "OnApplicationPause", paused);
            }
        }

        internal static void Quit()
        {
            if (QuitRequested)
            {
                return;
            }
            foreach (var b in ActiveBehaviours())
            {
                LifeCycle.Send(b, "OnApplicationQuit");
            }
            QuitRequested = true;
        }

        // Unloads the scene: everything not kept with DontDestroyOnLoad goes.
        internal static void UnloadScene()
        {
            foreach (var go in SceneObjects().Where(go => go.transform.parent == null && !go.keepOnLoad))
            {
                DestroyNow(go);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static int frameCount { get; internal set; }

        /// <summary>
        /// Only stored here: nothing reads it, so deltaTime, time and WaitForSeconds do not slow or
        /// stop with it as they do in Unity.
        /// </summary>
        public static float timeScale { get; set; } = 1f;

        public static float unscaledDeltaTime
        {
            get { return deltaTime; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)(DateTime.UtcNow - Process.GetCurrentProcess().StartTime.ToUniversalTime()).TotalSeconds; }
        }
    }

    public static class Application
    {
        // Reachable by default; the host (or a test) may switch it off.
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;

        public static string version
        {
            // A fixed string, where Unity returns the version set for the built project.
            get { return "1.0.0"; }
        }

        public static SystemLanguage systemLanguage
        {
            // Always Japanese, where Unity reports the language of the device.
            get { return SystemLanguage.Japanese; }
        }

        public static RuntimePlatform platform
        {
            // Always Android, where Unity reports the platform the player runs on.
            get { return RuntimePlatform.Android; }
        }

        public static string temporaryCachePath
        {
            get { return Folder("cache"); }
        }

        public static string persistentDataPath
        {
            get { return Folder("files"); }
        }

        internal static string Folder(string name)
        {
            string path = Path.Combine(EngineLoop.DataPath, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static void OpenURL(string url)
        {
            // Only prints the address; Unity hands it to the system to open.
            Console.WriteLine("[openurl] " + url);
        }

        public static void Quit()
        {
            Console.WriteLine("[quit]");
            EngineLoop.Quit();
        }
    }

    public enum RuntimePlatform
    {
        Android = 11,
        IPhonePlayer = 8
    }
}
