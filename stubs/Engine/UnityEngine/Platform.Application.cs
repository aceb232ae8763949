// Stand-in for Unity's player services: Application (paths on disk, quit, OpenURL), PlayerPrefs
// (a small file under persistentDataPath), Resources (the game's data files under src/Assets/Resources; a prefab as a
// text file "<name>.prefab" listing the type names of its components),
// AssetBundle (blank bundles), SystemInfo, GUIUtility.systemCopyBuffer, Profiler, XR subsystems (none)
// and the empty UnityEngine.Analytics.Analytics class that some files import with `using static`.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum SystemLanguage { ChineseSimplified, ChineseTraditional, Dutch, English, French, German, Italian, Japanese, Korean, Polish, Portuguese, Russian, Spanish, Unknown }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        static string persistentPath;

        /// <summary>Folder for saved data: $PERSISTENT_DATA_PATH, else &lt;temp&gt;/Program/persistent. Created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    var env = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                    persistentPath = string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "Program", "persistent") : env;
                }
                Directory.CreateDirectory(persistentPath);
                return persistentPath;
            }
            // Unity's persistentDataPath is read-only; this stub lets it be set.
            set { persistentPath = value; PlayerPrefs.Forget(); }
        }
        public static string dataPath => Path.GetDirectoryName(Resources.Folder ?? AppContext.BaseDirectory.TrimEnd('/', '\\'));
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => false;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused { get; private set; } = true;
        /// <summary>For the host: the window gains or loses focus (sends OnApplicationFocus to the active behaviours, raises focusChanged).</summary>
        public static void SetFocus(bool focus)
        {
            if (isFocused == focus) return;
            isFocused = focus;
            foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>()) if (mb.isActiveAndEnabled) Runtime.CallMessage(mb, "OnApplicationFocus", focus);
            focusChanged?.Invoke(focus);
        }
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Program";
        public static string identifier { get; set; } = "com.program.client";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        // The operating system's language, from the process's culture (e.g. LANG=fr_FR.UTF-8).
        public static SystemLanguage systemLanguage { get; set; } =
            Enum.TryParse(System.Globalization.CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0], out SystemLanguage l) ? l : SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>The addresses the game asked to open (the host or a test may read them).</summary>
        public static readonly List<string> OpenedURLs = new List<string>();
        /// <summary>
        /// Records and logs the address instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) { OpenedURLs.Add(url); Debug.Log("[Application] OpenURL " + url); }

        /// <summary>Set by Quit(); the host's frame loop stops when it is true.</summary>
        public static bool IsQuitting { get; set; }
        public static event Action quitting;
        public static event Action<bool> focusChanged;
        public static void Quit() => Quit(0);
        /// <summary>
        /// exitCode is ignored and the process keeps running; only IsQuitting and the quitting
        /// event tell the host to stop.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (IsQuitting) return;
            IsQuitting = true;
            Debug.Log("[Application] Quit");
            PlayerPrefs.Save();
            quitting?.Invoke();
        }

        static Application() => Runtime.OnReset += () => { IsQuitting = false; isFocused = true; OpenedURLs.Clear(); logMessageReceived = null; };
        /// <summary>Every message that Debug logs (condition, stack trace, type), as Unity raises it.</summary>
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    /// <summary>Key/value store kept as lines "type\tkey\tvalue" in persistentDataPath/PlayerPrefs.txt, loaded on first use.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        internal static void Forget() { lock (typeof(PlayerPrefs)) values = null; }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var p = line.Split('\t');
                        if (p.Length < 3) continue;
                        var key = Uri.UnescapeDataString(p[1]); var v = Uri.UnescapeDataString(p[2]);
                        values[key] = p[0] == "i" ? int.Parse(v) : p[0] == "f" ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : (object)v;
                    }
                return values;
            }
        }

        static T Get<T>(string key, T def) { lock (typeof(PlayerPrefs)) return Values.TryGetValue(key, out var v) && v is T t ? t : def; }
        /// <summary>
        /// Writes the whole file on every change, whereas Unity writes to disk on Save or quit.
        /// </summary>
        static void Set(string key, object value) { lock (typeof(PlayerPrefs)) { Values[key] = value; Save(); } }

        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key) => Get(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static bool HasKey(string key) { lock (typeof(PlayerPrefs)) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (typeof(PlayerPrefs)) { Values.Remove(key); Save(); } }
        public static void DeleteAll() { lock (typeof(PlayerPrefs)) { Values.Clear(); Save(); } }
        public static void Save()
        {
            lock (typeof(PlayerPrefs))
            {
                if (values == null) return;
                File.WriteAllLines(FilePath, values.Select(kv =>
                    (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(kv.Key) + "\t" +
                    Uri.EscapeDataString(kv.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString())));
            }
        }
    }

    /// <summary>
    /// Loads from the game's Resources folder on disk ($RESOURCES_PATH, else the src/Assets/Resources found by walking
    /// up from the program's folder). TextAsset: a file whose name without extension matches (null when absent, as in
    /// Unity). Sprite/Texture/AudioClip/Material/GameObject/ScriptableObject...: a blank asset of that type, the same
    /// object for the same path (a GameObject is an asset-like placeholder standing for a prefab).
    /// </summary>
    public static class Resources
    {
        static string folder;
        static bool searched;
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        static Resources() => Runtime.OnReset += () => loaded.Clear();

        public static string Folder
        {
            get
            {
                if (searched) return folder;
                searched = true;
                folder = Environment.GetEnvironmentVariable("RESOURCES_PATH");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = null;
                    for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null && folder == null; dir = dir.Parent)
                    {
                        var candidate = Path.Combine(dir.FullName, "src", "Assets", "Resources");
                        if (Directory.Exists(candidate)) folder = candidate;
                    }
                }
                return folder;
            }
            set { folder = value; searched = true; loaded.Clear(); }
        }

        static string FindFile(string path)
        {
            if (Folder == null || path == null) return null;
            var full = Path.Combine(Folder, path.Replace('\\', '/'));
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta"))
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name);
        }

        static TextAsset ReadText(string file) => new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                var file = FindFile(path);
                if (file != null) return ReadText(file);
                if (type == typeof(TextAsset)) return null;
                // An untyped load with no matching file returns a GameObject placeholder, where
                // Unity returns null.
                type = typeof(GameObject);
            }
            lock (loaded)
            {
                if (loaded.TryGetValue((path, type), out var asset) && asset != null) return asset;
                var prefab = type == typeof(GameObject) ? FindFile(path) : null;
                // A missing asset of a non-text type gives a cached blank object instead of
                // Unity's null.
                asset = prefab != null && prefab.EndsWith(".prefab") ? Prefab(prefab) : Blank(type, Path.GetFileName(path));
                if (asset != null) loaded[(path, type)] = asset;
                return asset;
            }
        }

        // A prefab in its plainest form: a text file "<name>.prefab" listing the type names of its root components.
        static GameObject Prefab(string file)
        {
            var go = Runtime.NewAssetPlaceholder(Path.GetFileNameWithoutExtension(file));
            foreach (var name in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l != ""))
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
                if (type != null) go.AddComponent(type);
            }
            return go;
        }

        internal static Object Blank(Type type, string name)
        {
            if (type == typeof(GameObject)) return Runtime.NewAssetPlaceholder(name);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                return Runtime.NewAssetPlaceholder(name).GetComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                var so = ScriptableObject.CreateInstance(type);
                so.name = name;
                Runtime.FillPlaceholders(so, Runtime.NewAssetPlaceholder(name));
                return so;
            }
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(TextAsset));
        public static Object[] LoadAll(string path, Type type)
        {
            // Only text files are loaded, and any other type gives an empty array. The untyped
            // overload is limited to TextAsset too, whereas Unity loads every type.
            if (Folder == null || type != typeof(TextAsset)) return new Object[0];
            var dir = Path.Combine(Folder, path.Replace('\\', '/'));
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => (Object)ReadText(f)).ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
        public static void UnloadAsset(Object asset) { }
    }

    /// <summary>Bundles are not shipped: LoadFromFile gives a blank bundle whose assets are blank objects of the asked type.</summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<(string, Type), Object> assets = new Dictionary<(string, Type), Object>();
        public bool Unloaded { get; private set; }
        /// <summary>
        /// Never null, whether or not the file exists, unlike Unity.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) => new AssetBundle { name = Path.GetFileName(path) };
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public Object LoadAsset(string name, Type type)
        {
            if (Unloaded) return null;
            if (type == typeof(Object)) type = typeof(GameObject);
            if (!assets.TryGetValue((name, type), out var a)) assets[(name, type)] = a = Resources.Blank(type, name);
            return a;
        }
        /// <summary>
        /// True for any name until Unload, while Unity answers only for assets the bundle holds.
        /// </summary>
        public bool Contains(string name) => !Unloaded;
        public void Unload(bool unloadAllLoadedObjects) { Unloaded = true; assets.Clear(); }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string deviceModel => Environment.MachineName;
        public static string deviceName => Environment.MachineName;
        public static string deviceUniqueIdentifier => "00000000000000000000000000000000";
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int processorCount => Environment.ProcessorCount;
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class IntegratedSubsystem { public bool running { get; protected set; } }
    public class IntegratedSubsystemDescriptor { public string id { get; protected set; } }

    /// <summary>No XR device: no descriptors, no subsystems.</summary>
    public static class SubsystemManager
    {
        public static void GetSubsystemDescriptors<T>(List<T> descriptors) => descriptors.Clear();
        public static void GetSubsystems<T>(List<T> subsystems) => subsystems.Clear();
    }
}

namespace UnityEngine.XR
{
    public class XRDisplaySubsystem : IntegratedSubsystem { }
    public class XRDisplaySubsystemDescriptor : IntegratedSubsystemDescriptor { }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().HeapSizeBytes + GC.GetGCMemoryInfo().FragmentedBytes;
    }
}

namespace UnityEngine.Analytics
{
    /// <summary>Imported with `using static` by some views; no member is used.</summary>
    public static class Analytics { }
}
