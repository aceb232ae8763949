// Stand-in for UnityEngine.SceneManagement. Scene files are not here: the host registers what each
// scene name holds (an action that creates its root objects), and loading a scene destroys the roots
// that are not DontDestroyOnLoad, then runs that action.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => name != null;
        public bool IsValid() => name != null;
        public GameObject[] GetRootGameObjects() => Runtime.RootObjects().ToArray();
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> registered = new List<(string, Action)>();
        static readonly List<(string name, AsyncOperation op)> pending = new List<(string, AsyncOperation)>();
        static Scene active;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCount => active.isLoaded ? 1 : 0;
        public static int sceneCountInBuildSettings => registered.Count;

        /// <summary>The host says what a scene holds: an action that creates its root objects.</summary>
        public static void RegisterScene(string name, Action build)
        {
            registered.RemoveAll(r => r.name == name);
            registered.Add((name, build));
        }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string name) => Queue(name);
        /// <summary>
        /// The mode is ignored, so an Additive load also destroys the current roots and replaces
        /// the scene, and sceneLoaded always reports Single; Unity keeps the loaded scenes when
        /// Additive is asked.
        /// </summary>
        public static void LoadScene(string name, LoadSceneMode mode) => Queue(name);
        public static void LoadScene(int index) => Queue(registered[index].name);
        public static AsyncOperation LoadSceneAsync(string name) => Queue(name);
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode) => Queue(name);
        public static AsyncOperation LoadSceneAsync(int index) => Queue(registered[index].name);

        static AsyncOperation Queue(string name)
        {
            // An unknown name throws here; Unity only logs this error, and LoadSceneAsync then
            // returns null.
            if (!registered.Any(r => r.name == name)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            var op = new AsyncOperation();
            pending.Add((name, op));
            return op;
        }

        /// <summary>Loads a scene now (the host's first scene).</summary>
        public static void LoadNow(string name) { Queue(name); ProcessPending(); }

        internal static void ProcessPending()
        {
            while (pending.Count > 0)
            {
                var (name, op) = pending[0];
                pending.RemoveAt(0);
                if (!op.allowSceneActivation) { op.progress = 0.9f; pending.Add((name, op)); return; }
                int index = registered.FindIndex(r => r.name == name);
                foreach (var root in Runtime.RootObjects()) if (!root.dontDestroy) Runtime.DestroyNow(root);
                active = new Scene { name = name, buildIndex = index };
                registered[index].build();
                op.Complete();
                sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            }
        }

        internal static void Clear() { pending.Clear(); active = default; }
    }
}
