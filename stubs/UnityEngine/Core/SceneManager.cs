// Stand-in for the Unity engine (UnityEngine.SceneManagement): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        int h;
        internal Scene(int handle) { h = handle; }
        internal SceneManager.SceneData Data => SceneManager.Get(h);
        public int handle => h;
        public string name { get => Data?.name; set { if (Data != null) Data.name = value; } }
        public GameObject[] GetRootGameObjects()
        {
            var self = this;
            return EngineLoop.GameObjects.Where(g => Object.Alive(g) && g.transform.parent == null && g.scene == self).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.h == b.h;
        public static bool operator !=(Scene a, Scene b) => a.h != b.h;
        public bool Equals(Scene o) => h == o.h;
        public override bool Equals(object o) => o is Scene s && s.h == h;
        public override int GetHashCode() => h;
        public override string ToString() => name ?? "";
    }

    public static class SceneManager
    {
        internal class SceneData { public int handle; public string name, path; public int buildIndex; public bool loaded = true; }
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly SceneData dontDestroy = new SceneData { handle = -1, name = "DontDestroyOnLoad", buildIndex = -1 };
        static int nextHandle = 1;
        static SceneData active;
        static readonly List<Action> pending = new List<Action>();
        /// <summary>Stand-in only: the scene names of the build, by build index (LoadScene(int) reads it; an unknown name is appended).</summary>
        public static readonly List<string> BuildScenes = new List<string> { "Main" };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { EngineLoop.Resetting += Reset; Reset(); }
        static void Reset()
        {
            scenes.Clear(); pending.Clear(); nextHandle = 1;
            active = Create(BuildScenes.Count > 0 ? BuildScenes[0] : "Main");
        }
        static SceneData Create(string name)
        {
            int index = BuildScenes.IndexOf(name);
            // A name missing from BuildScenes is added and loaded in this stub, unlike Unity,
            // which fails to load a scene that is not in the build settings.
            if (index < 0) { BuildScenes.Add(name); index = BuildScenes.Count - 1; }
            var d = new SceneData { handle = nextHandle++, name = name, path = "Assets/Scenes/" + name + ".unity", buildIndex = index };
            scenes.Add(d);
            return d;
        }
        internal static SceneData Get(int handle) => handle == -1 ? dontDestroy : scenes.FirstOrDefault(s => s.handle == handle);
        internal static Scene DontDestroyScene => new Scene(-1);

        public static Scene GetActiveScene() => new Scene(active?.handle ?? 0);

        // Loads at once: a Single load destroys every object not kept by DontDestroyOnLoad, then raises the events.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // The load completes within this call, unlike Unity, where LoadScene finishes loading
            // in the next frame.
            if (mode == LoadSceneMode.Single)
                foreach (var s in scenes.ToArray()) Unload(s);
            var d = Create(sceneName);
            var scene = new Scene(d.handle);
            if (mode == LoadSceneMode.Single || active == null) { var old = GetActiveScene(); active = d; activeSceneChanged?.Invoke(old, scene); }
            Time.levelLoadTime = Time.now;
            sceneLoaded?.Invoke(scene, mode);
        }
        static void Unload(SceneData s)
        {
            var scene = new Scene(s.handle);
            foreach (var go in scene.GetRootGameObjects()) go.DestroyNow();
            s.loaded = false; scenes.Remove(s);
            if (active == s) active = null;
            sceneUnloaded?.Invoke(scene);
        }
        internal static void ProcessPending()
        {
            var run = pending.ToArray(); pending.Clear();
            foreach (var a in run) if (a != null) a();
        }
    }
}

namespace UnityEngine
{
}
