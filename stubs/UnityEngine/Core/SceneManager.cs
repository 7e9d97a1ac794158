// Stand-in for the Unity engine (UnityEngine.SceneManagement): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        int h;
        internal Scene(int handle) { h = handle; }
        internal SceneManager.SceneData Data => SceneManager.Get(h);
        public int handle => h;
        public string name { get => Data?.name; set { if (Data != null) Data.name = value; } }
        public string path => Data?.path;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.loaded ?? false;
        public bool isDirty => false;
        public int rootCount => GetRootGameObjects().Length;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects()
        {
            var self = this;
            return EngineLoop.GameObjects.Where(g => Object.Alive(g) && g.transform.parent == null && g.scene == self).ToArray();
        }
        public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRootGameObjects()); }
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
            if (index < 0) { BuildScenes.Add(name); index = BuildScenes.Count - 1; }
            var d = new SceneData { handle = nextHandle++, name = name, path = "Assets/Scenes/" + name + ".unity", buildIndex = index };
            scenes.Add(d);
            return d;
        }
        internal static SceneData Get(int handle) => handle == -1 ? dontDestroy : scenes.FirstOrDefault(s => s.handle == handle);
        internal static Scene DontDestroyScene => new Scene(-1);

        public static int sceneCount => scenes.Count;
        public static int loadedSceneCount => scenes.Count(s => s.loaded);
        public static int sceneCountInBuildSettings => BuildScenes.Count;
        public static Scene GetActiveScene() => new Scene(active?.handle ?? 0);
        public static bool SetActiveScene(Scene scene)
        {
            var d = Get(scene.handle); if (d == null || d == dontDestroy) return false;
            var old = GetActiveScene(); active = d; activeSceneChanged?.Invoke(old, scene); return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(scenes[index].handle);
        public static Scene GetSceneByName(string name) => new Scene(scenes.FirstOrDefault(s => s.name == name)?.handle ?? 0);
        public static Scene GetSceneByBuildIndex(int index) => new Scene(scenes.FirstOrDefault(s => s.buildIndex == index)?.handle ?? 0);
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) throw new ArgumentException("Only root GameObjects can be moved to a scene.");
            go.dontDestroyOnLoad = scene.handle == -1; if (scene.handle != -1) go.sceneField = scene;
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) if (scene.handle != -1) t.gameObject.sceneField = scene;
        }
        public static Scene CreateScene(string sceneName)
        {
            var d = new SceneData { handle = nextHandle++, name = sceneName, buildIndex = -1 };
            scenes.Add(d); return new Scene(d.handle);
        }

        // Loads at once: a Single load destroys every object not kept by DontDestroyOnLoad, then raises the events.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(BuildScenes[sceneBuildIndex], mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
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
        // Async loads complete at the start of the next EngineLoop.Step.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            pending.Add(() => { LoadScene(sceneName, mode); op.Complete(); });
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(BuildScenes[sceneBuildIndex], mode);
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            pending.Add(() => { var d = Get(scene.handle); if (d != null && d != dontDestroy) Unload(d); if (active == null && scenes.Count > 0) active = scenes[0]; op.Complete(); });
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        internal static void ProcessPending()
        {
            var run = pending.ToArray(); pending.Clear();
            foreach (var a in run) if (a != null) a();
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }
}
