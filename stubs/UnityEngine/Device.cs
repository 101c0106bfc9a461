// Stand-in for the Unity engine: the phone itself (screen, system info, keys, log, saved
// preferences) and a tiny fake of the Android calls the game makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        English = 10,
        Japanese = 22
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    // A 640x1136 portrait phone; width and height swap while the orientation is a landscape one.
    public static class Screen
    {
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait = true;
        public static bool autorotateToLandscapeLeft;
        public static bool autorotateToLandscapeRight;
        public static bool fullScreen = true;

        private static bool Landscape
        {
            get { return orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight; }
        }

        public static int width { get { return Landscape ? 1136 : 640; } }
        public static int height { get { return Landscape ? 640 : 1136; } }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "StandIn Phone"; } }
        public static string operatingSystem { get { return "Android OS 13 / API-33 (StandIn)"; } }
        public static string deviceUniqueIdentifier { get { return "5d1a0c3e9b7f42a6"; } }
        public static int graphicsDeviceVendorID { get { return 20803; } }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Unity returns the first enabled camera tagged MainCamera; here any camera found counts,
        /// tag or not.
        /// </summary>
        public static Camera main { get { return FindObjectOfType<Camera>(); } }
    }

    // A key is down during the one frame it was pressed: the host calls PressKey, the player
    // loop calls EndFrame at the end of each frame.
    public static class Input
    {
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static void PressKey(KeyCode key)
        {
            lock (pressed)
            {
                pressed.Add(key);
            }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            lock (pressed)
            {
                return pressed.Contains(key);
            }
        }

        public static void EndFrame()
        {
            lock (pressed)
            {
                pressed.Clear();
            }
        }
    }

    // Writes to standard output, one line per call.
    public static class Debug
    {
        private static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(prefix + text.Replace("\r", "").Replace("\n", "\\n"));
        }

        public static void Log(object message)
        {
            Write("[log] ", message);
        }

        public static void LogWarning(object message)
        {
            Write("[warn] ", message);
        }

        public static void LogError(object message)
        {
            Write("[error] ", message);
        }

        public static void LogException(Exception exception)
        {
            Write("[error] ", exception);
        }
    }

    // Kept in PlayerPrefs.json under the data folder: read on first use (and again when the data
    // folder changes or Reload is called), written on every change.
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store store;
        private static string loadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(EngineLoop.DataPath, "PlayerPrefs.json"); }
        }

        private static Store Current
        {
            get
            {
                string path = FilePath;
                if (store == null || loadedFrom != path)
                {
                    store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
                    loadedFrom = path;
                }
                return store;
            }
        }

        // Forgets what is in memory, so the next call reads the file again (a restarted game).
        public static void Reload()
        {
            store = null;
        }

        public static void Save()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(Current));
        }

        // A key holds one value of one type, as in Unity.
        private static void Remove(string key)
        {
            Current.ints.Remove(key);
            Current.floats.Remove(key);
            Current.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            Remove(key);
            Current.ints[key] = value;
            // Unity keeps changes in memory until Save or quit; here every setter and DeleteKey
            // writes the file at once.
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            Remove(key);
            Current.floats[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            Remove(key);
            Current.strings[key] = value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Current.ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Current.floats.TryGetValue(key, out float value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Current.strings.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Current.ints.ContainsKey(key) || Current.floats.ContainsKey(key) || Current.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            store = new Store();
            loadedFrom = FilePath;
            Save();
        }
    }

    public delegate void AndroidJavaRunnable();

    // A tiny fake Android: each object is known by its Java class name, and a call, static or
    // not, is answered from the table below by "class.member"; any other call does nothing and
    // gives default(T).
    public class AndroidJavaObject : IDisposable
    {
        private delegate object Answer(AndroidJavaObject self, object[] args);

        private static readonly Dictionary<string, Answer> answers = new Dictionary<string, Answer>
        {
            ["com.unity3d.player.UnityPlayer.currentActivity"] = (o, a) => new AndroidJavaObject("android.app.Activity"),
            ["android.app.Activity.getApplicationContext"] = (o, a) => new AndroidJavaObject("android.content.Context"),
            ["android.app.Activity.runOnUiThread"] = (o, a) => { ((AndroidJavaRunnable)a[0])(); return null; },
            ["android.app.Activity.getSystemService"] = (o, a) => new AndroidJavaObject("android.content.ClipboardManager"),
            ["android.content.ClipData.newPlainText"] = (o, a) => new AndroidJavaObject("android.content.ClipData", a),
            ["android.content.ClipboardManager.setPrimaryClip"] = (o, a) => Print("[clipboard] ", ((AndroidJavaObject)a[0]).args[1]),
            ["android.content.Context.getPackageManager"] = (o, a) => new AndroidJavaObject("android.content.pm.PackageManager"),
            ["android.content.pm.PackageManager.getPackageInfo"] = (o, a) => new AndroidJavaObject("android.content.pm.PackageInfo"),
            ["android.content.pm.PackageInfo.versionName"] = (o, a) => Application.version,
            ["android.os.Environment.getExternalStorageDirectory"] = (o, a) => ExternalStorage(),
            ["java.io.File.toString"] = (o, a) => o.args[0],
            ["com.amatz.toast.ToastPlugins.showToast"] = (o, a) => Print("[toast] ", a[0]),
        };

        private readonly string className;
        private readonly object[] args;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            this.args = args;
        }

        private static object Print(string prefix, object text)
        {
            Console.WriteLine(prefix + text);
            return null;
        }

        private static AndroidJavaObject ExternalStorage()
        {
            string path = EngineLoop.DataPath + "/external";
            Directory.CreateDirectory(path);
            return new AndroidJavaObject("java.io.File", path);
        }

        private T Ask<T>(string member, object[] callArgs)
        {
            if (answers.TryGetValue(className + "." + member, out Answer answer))
            {
                object result = answer(this, callArgs);
                return result == null ? default(T) : (T)result;
            }
            // Unity's bridge calls into Java and throws an AndroidJavaException for a member Java
            // lacks; here an unlisted member is silently answered with default(T).
            return default(T);
        }

        public T Call<T>(string method, params object[] callArgs)
        {
            return Ask<T>(method, callArgs);
        }

        public void Call(string method, params object[] callArgs)
        {
            Ask<object>(method, callArgs);
        }

        public T CallStatic<T>(string method, params object[] callArgs)
        {
            return Ask<T>(method, callArgs);
        }

        public void CallStatic(string method, params object[] callArgs)
        {
            Ask<object>(method, callArgs);
        }

        public T Get<T>(string field)
        {
            return Ask<T>(field, new object[0]);
        }

        public T GetStatic<T>(string field)
        {
            return Ask<T>(field, new object[0]);
        }

        /// <summary>
        /// Unity releases the Java reference here; this stub holds none, so nothing is freed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
