// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene): scenes are builders the host
// registers by name; loading one destroys every object not kept by DontDestroyOnLoad and runs the
// builder (at the end of the current frame, or at once when called between frames).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }

        public int buildIndex { get; }

        public bool IsValid()
        {
            return name != null;
        }
    }

    public static class SceneManager
    {
        private static readonly List<string> names = new List<string>();
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static Scene active = new Scene(null, -1);
        private static string pending;

        /// <summary>Host helper: the builder that makes the scene's objects (its build index is the order
        /// of registration).</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (!builders.ContainsKey(name))
            {
                names.Add(name);
            }
            builders[name] = build;
        }

        public static void LoadScene(string sceneName)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pending = sceneName;
            if (!EngineLoop.InFrame)
            {
                LoadPending();
            }
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= names.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded.");
                return;
            }
            LoadScene(names[sceneBuildIndex]);
        }

        public static Scene GetActiveScene()
        {
            return active;
        }

        internal static void LoadPending()
        {
            if (pending == null)
            {
                return;
            }
            string name = pending;
            pending = null;
            EngineLoop.UnloadScene();
            active = new Scene(name, names.IndexOf(name));
            Time.levelLoadTime = Time.now;
            EngineLoop.Build(builders[name]);
        }

        internal static void Reset()
        {
            names.Clear();
            builders.Clear();
            active = new Scene(null, -1);
            pending = null;
        }
    }
}
