// Stand-in for Unity's UnityEngine.SceneManagement: scenes are named groups of root objects. The project's
// engine scenes are not shipped, so loading a scene replaces the loaded objects (all but DontDestroyOnLoad
// ones) with an empty scene of that name; the host builds what the scene holds.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public partial struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public int handle => m_Handle;

        public string name => SceneManager.NameOf(m_Handle);

        public string path => name.Length == 0 ? "" : "Assets/Scenes/" + name + ".unity";

        public int buildIndex => -1;

        public bool isLoaded => SceneManager.IsLoaded(m_Handle);

        public bool IsValid() => m_Handle != 0;

        public int rootCount => GetRootGameObjects().Length;

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (var go in GameObject.AllLive())
                if (go.transform.parent == null && go.scene.handle == m_Handle) roots.Add(go);
            return roots.ToArray();
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public static partial class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -1;
        static readonly Dictionary<int, string> s_scenes = new Dictionary<int, string> { { 1, "" } };
        static int s_nextHandle = 2;
        static int s_active = 1;

        internal static int ActiveSceneHandle => s_active;

        internal static string NameOf(int handle) =>
            handle == DontDestroyOnLoadHandle ? "DontDestroyOnLoad" : s_scenes.TryGetValue(handle, out var n) ? n : "";

        internal static bool IsLoaded(int handle) => handle == DontDestroyOnLoadHandle || s_scenes.ContainsKey(handle);

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => s_scenes.Count;

        public static Scene GetActiveScene() => new Scene(s_active);

        public static bool SetActiveScene(Scene scene)
        {
            if (!s_scenes.ContainsKey(scene.handle)) return false;
            var old = new Scene(s_active);
            s_active = scene.handle;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            int i = 0;
            foreach (var h in s_scenes.Keys)
                if (i++ == index) return new Scene(h);
            throw new ArgumentException("Invalid scene index");
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var pair in s_scenes)
                if (pair.Value == name) return new Scene(pair.Key);
            return default;
        }

        /// <summary>Names the scene the host built by hand (the boot scene) without unloading anything.</summary>
        public static void NameActiveScene(string name) => s_scenes[s_active] = name;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            int handle = s_nextHandle++;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in GameObject.AllLive())
                    if (go.transform.parent == null && !go.m_DontDestroyOnLoad) Object.DestroyImmediate(go);
                var unloaded = new List<int>(s_scenes.Keys);
                s_scenes.Clear();
                foreach (var h in unloaded) sceneUnloaded?.Invoke(new Scene(h));
            }
            s_scenes[handle] = sceneName;
            if (mode == LoadSceneMode.Single)
            {
                var old = new Scene(s_active);
                s_active = handle;
                Time.MarkLevelLoad();
                activeSceneChanged?.Invoke(old, new Scene(handle));
            }
            sceneLoaded?.Invoke(new Scene(handle), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            void Load()
            {
                EngineLoop.Updated -= Load;
                LoadScene(sceneName, mode);
                op.Complete();
            }
            EngineLoop.Updated += Load;
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            foreach (var go in scene.GetRootGameObjects()) Object.Destroy(go);
            if (s_scenes.Remove(scene.handle)) sceneUnloaded?.Invoke(scene);
            op.Complete();
            return op;
        }
    }
}
