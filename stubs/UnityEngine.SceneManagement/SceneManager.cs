// Stand-in for Unity's SceneManager: a list of build scenes; loading destroys the roots not kept by
// DontDestroyOnLoad, makes the scene active, lets the host build its objects, raises sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal int index;
        internal string sceneName;
        public int buildIndex => index;
        public string name => sceneName;
    }

    public static class SceneManager
    {
        /// <summary>The build scenes' names, by build index (set by the host).</summary>
        public static readonly List<string> BuildScenes = new List<string>();
        static Scene active = new Scene { index = -1, sceneName = "" };
        static readonly List<(int index, AsyncOperation op)> pending = new List<(int, AsyncOperation)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static int sceneCountInBuildSettings => BuildScenes.Count;
        public static Scene GetActiveScene() => active;

        static int IndexOf(string name)
        {
            int i = BuildScenes.IndexOf(name);
            if (i < 0) throw new ArgumentException($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
            return i;
        }
        public static void LoadScene(int index) => Queue(index);
        public static void LoadScene(string name) => Queue(IndexOf(name));
        public static AsyncOperation LoadSceneAsync(int index) => Queue(index);
        public static AsyncOperation LoadSceneAsync(string name) => Queue(IndexOf(name));
        /// <summary>
        /// Nothing is unloaded and sceneUnloaded is not raised. Unity's UnloadSceneAsync removes
        /// the scene's objects and raises sceneUnloaded when it is done.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(int index) { var op = new AsyncOperation(); op.Finish(); return op; }

        static AsyncOperation Queue(int index)
        {
            // Unity reports an index outside the build list by logging this message as an error
            // without throwing, and its LoadSceneAsync then returns null; here both load methods
            // throw.
            if (index < 0 || index >= BuildScenes.Count) throw new ArgumentException($"Scene with build index {index} couldn't be loaded because it has not been added to the build settings");
            var op = new AsyncOperation();
            pending.Add((index, op));
            return op;
        }

        /// <summary>Loads a build scene now, as the start of a frame does for a queued load.</summary>
        public static void LoadNow(int index)
        {
            Host.DestroySceneObjects();
            if (active.index >= 0) sceneUnloaded?.Invoke(active);
            active = new Scene { index = index, sceneName = BuildScenes[index] };
            if (Host.SceneBuilders.TryGetValue(index, out var build)) build();
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void RunPending()
        {
            foreach (var p in pending.ToList())
            {
                if (!p.op.allowSceneActivation) { p.op.progress = 0.9f; continue; }
                pending.Remove(p);
                LoadNow(p.index);
                p.op.Finish();
            }
        }

        internal static void Reset()
        {
            BuildScenes.Clear(); pending.Clear(); sceneLoaded = null; sceneUnloaded = null;
            active = new Scene { index = -1, sceneName = "" };
        }
    }
}
