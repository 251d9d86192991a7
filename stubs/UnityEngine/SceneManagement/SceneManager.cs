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

        public static Scene GetActiveScene() => new Scene(s_active);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// Unity finishes LoadScene a frame later; here a Single load destroys the old roots and
        /// makes the new scene active before returning. Any name works, where Unity logs an error
        /// for a scene not in the build.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            int handle = s_nextHandle++;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in GameObject.AllLive())
                    if (go.transform.parent == null && !go.m_DontDestroyOnLoad) Object.DestroyImmediate(go);
                s_scenes.Clear();
            }
            s_scenes[handle] = sceneName;
            if (mode == LoadSceneMode.Single)
            {
                s_active = handle;
                Time.MarkLevelLoad();
            }
        }
    }
}
