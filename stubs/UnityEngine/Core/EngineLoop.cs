// Stand-in only (no such type in the Unity engine): the frame loop a driver (example program, tests) calls instead of the engine's player loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<Object> Assets = new List<Object>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<PendingInvoke> Invokes = new List<PendingInvoke>();
        static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
        static float fixedAccumulator;
        internal static event Action Resetting;

        /// <summary>Rethrow exceptions from behaviour messages instead of logging them (the engine logs and goes on).</summary>
        public static bool RethrowExceptions { get; set; }
        public static int FixedStepsLastFrame { get; private set; }
        public static bool QuitRequested { get; internal set; }

        internal enum Msg { Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnGUI, OnCollisionEnter, OnCollisionStay, OnCollisionExit, OnTriggerEnter, OnTriggerStay, OnTriggerExit }
        internal enum Phase { Update, Fixed, EndOfFrame }
        internal class PendingInvoke { public MonoBehaviour target; public string method; public double at; public float repeat; }

        static readonly int MsgCount = Enum.GetValues(typeof(Msg)).Length;
        static readonly Dictionary<Type, MethodInfo[]> cache = new Dictionary<Type, MethodInfo[]>();
        internal static MethodInfo Find(Type type, Msg msg)
        {
            if (!cache.TryGetValue(type, out var methods))
            {
                methods = new MethodInfo[MsgCount];
                for (int i = 0; i < MsgCount; i++) methods[i] = FindMethod(type, ((Msg)i).ToString());
                cache[type] = methods;
            }
            return methods[(int)msg];
        }
        static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                var found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract).OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
                if (found != null) return found;
            }
            return null;
        }
        internal static bool Has(MonoBehaviour b, Msg msg) => Find(b.GetType(), msg) != null;
        internal static object Send(MonoBehaviour b, Msg msg, object arg = null)
        {
            var m = Find(b.GetType(), msg);
            return m == null ? null : Call(b, m, arg);
        }
        internal static object Call(object target, MethodInfo m, object arg)
        {
            try { return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                if (RethrowExceptions) ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                Debug.LogException(e.InnerException);
                return null;
            }
        }
        internal static void SendOptional(object target, string name, object arg)
        {
            var m = FindMethod(target.GetType(), name);
            if (m != null) Call(target, m, arg);
        }

        internal static void QueueDestroy(Object obj, double at) => destroyQueue.Add((obj, at));

        static IEnumerable<MonoBehaviour> Live() => Behaviours.ToArray().Where(b => Object.Alive(b) && b.enabledState);
        static void RunStarts()
        {
            foreach (var b in Live())
                if (!b.started && b.enabledState)
                {
                    b.started = true;
                    if (Send(b, Msg.Start) is System.Collections.IEnumerator routine && b.isActiveAndEnabled) b.StartCoroutine(routine);
                }
        }
        static void Each(Msg msg) { foreach (var b in Live()) if (b.started && b.enabledState && Has(b, msg)) Send(b, msg); }
        static void RunCoroutines(Phase phase)
        {
            foreach (var b in Behaviours.ToArray())
                if (Object.Alive(b) && b.coroutines != null)
                    foreach (var c in b.coroutines.ToArray())
                        if (!c.done && c.Ready(phase)) c.MoveNext();
        }

        /// <summary>Runs one frame: time, fixed steps with physics, Update, coroutines, LateUpdate, canvas, OnGUI, end of frame, destroys.</summary>
        public static void Step(float deltaTime)
        {
            if (deltaTime < 0) deltaTime = 0;
            Time.frameCount++;
            Time.unscaledDelta = deltaTime;
            Time.frameDelta = Math.Min(deltaTime, Time.maximumDeltaTime) * Time.timeScale;
            Time.now += Time.frameDelta; Time.unscaledNow += deltaTime; Time.realNow += deltaTime;
            SceneManagement.SceneManager.ProcessPending();
            InputSystem.InputSystem.BeginFrame();
            RunStarts();

            fixedAccumulator += Time.frameDelta;
            int steps = 0;
            while (Time.fixedDeltaTime > 0 && fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && steps < 50)
            {
                fixedAccumulator -= Time.fixedDeltaTime; steps++;
                Time.inFixed = true;
                Time.fixedStepTime = Time.timeScale > 0 ? Time.fixedDeltaTime / Time.timeScale : 0;
                Time.fixedNow += Time.fixedDeltaTime; Time.fixedUnscaledNow += Time.fixedStepTime;
                try
                {
                    Each(Msg.FixedUpdate);
                    PhysicsWorld.AutoStep(Time.fixedDeltaTime);
                    RunCoroutines(Phase.Fixed);
                }
                finally { Time.inFixed = false; }
            }
            FixedStepsLastFrame = steps;

            RunStarts();
            Each(Msg.Update);
            RunInvokes();
            RunCoroutines(Phase.Update);
            Each(Msg.LateUpdate);
            UI.Graphic.UpdateCanvases();
            if (Behaviours.Any(b => Object.Alive(b) && b.enabledState && Has(b, Msg.OnGUI)))
            {
                // OnGUI runs once per frame with only a Repaint event, unlike Unity, which also
                // calls it for a Layout event and for input events.
                Event.current = new Event { type = EventType.Repaint };
                Each(Msg.OnGUI);
                Event.current = null;
            }
            RunCoroutines(Phase.EndOfFrame);
            ProcessDestroys(false);
            Behaviours.RemoveAll(b => b.destroyed);
            InputSystem.InputSystem.EndFrame();
        }
        /// <summary>Runs several frames of the same length.</summary>
        public static void Run(int frames, float deltaTime = 1f / 60f) { for (int i = 0; i < frames; i++) Step(deltaTime); }
        /// <summary>Runs frames until the game time has advanced by the given seconds.</summary>
        public static void RunFor(float seconds, float deltaTime = 1f / 60f) { var end = Time.timeAsDouble + seconds; while (Time.timeAsDouble < end - 1e-6) Step(deltaTime); }

        static void RunInvokes()
        {
            foreach (var inv in Invokes.ToArray())
            {
                if (!Object.Alive(inv.target)) { Invokes.Remove(inv); continue; }
                if (Time.timeAsDouble < inv.at || !inv.target.isActiveAndEnabled) continue;
                if (inv.repeat > 0) inv.at += inv.repeat; else Invokes.Remove(inv);
                SendOptional(inv.target, inv.method, null);
            }
        }
        static void ProcessDestroys(bool all)
        {
            var due = destroyQueue.Where(d => all || d.at <= Time.timeAsDouble + 1e-9).ToList();
            foreach (var d in due) { destroyQueue.Remove(d); d.obj.destroyQueued = false; if (Object.Alive(d.obj)) d.obj.DestroyNow(); }
        }

        /// <summary>Destroys every object, clears the loop and resets Time (for tests).</summary>
        public static void Reset()
        {
            foreach (var go in GameObjects.ToArray()) if (Object.Alive(go) && go.transform.parent == null) go.DestroyNow();
            foreach (var a in Assets.ToArray()) if (Object.Alive(a)) a.DestroyNow();
            GameObjects.Clear(); Assets.Clear(); Behaviours.Clear(); Invokes.Clear(); destroyQueue.Clear();
            fixedAccumulator = 0; FixedStepsLastFrame = 0; QuitRequested = false;
            Time.Reset();
            UI.Graphic.ResetAll(); Collider.All.Clear(); Rigidbody.All.Clear(); PhysicsWorld.Clear();
            Physics.gravity = new Vector3(0, -9.81f, 0); Cursor.visible = true; Cursor.lockState = CursorLockMode.None; Application.isFocused = true;
            Resetting?.Invoke();
        }
    }
}
