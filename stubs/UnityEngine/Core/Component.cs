// Stand-in for the Unity engine (Component, Behaviour, MonoBehaviour): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => go.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public void GetComponentsInChildren<T>(List<T> results) => go.GetComponentsInChildren(results);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => go.GetComponentInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);

        internal virtual void RefreshActive() { }
        internal virtual void OnDestroying(bool wasActive) { }
        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (go == null) { destroyed = true; return; }
            if (this is Transform) { go.DestroyNow(); return; }
            go.RemoveComponent(this);
        }
    }

    public class Behaviour : Component
    {
        bool enabledField = true;
        public bool enabled { get => enabledField; set { if (enabledField == value) return; enabledField = value; if (go != null && !destroyed) RefreshActive(); } }
        public bool isActiveAndEnabled => enabledField && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enabledState, started;
        internal List<Coroutine> coroutines;
        public bool useGUILayout { get; set; } = true;

        internal override void OnCloned() { awoken = enabledState = started = false; coroutines = null; }
        internal override void RefreshActive()
        {
            bool goActive = !destroyed && go.activeInHierarchy;
            if (goActive && !awoken)
            {
                awoken = true;
                EngineLoop.Behaviours.Add(this);
                EngineLoop.Send(this, EngineLoop.Msg.Awake);
                if (destroyed || !go.activeInHierarchy) return;
            }
            bool want = goActive && enabled && awoken;
            if (want && !enabledState) { enabledState = true; EngineLoop.Send(this, EngineLoop.Msg.OnEnable); }
            else if (!want && enabledState)
            {
                enabledState = false;
                EngineLoop.Send(this, EngineLoop.Msg.OnDisable);
                if (!goActive) StopAllCoroutines();
            }
        }
        internal override void OnDestroying(bool wasActive)
        {
            StopAllCoroutines();
            if (awoken) EngineLoop.Send(this, EngineLoop.Msg.OnDestroy);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!isActiveAndEnabled) { Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!"); return null; }
            var c = new Coroutine(this, routine);
            (coroutines ??= new List<Coroutine>()).Add(c);
            c.MoveNext();
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Invoke(this, null));
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.done = true; coroutines?.Remove(routine); } }
        public void StopCoroutine(IEnumerator routine) { if (coroutines == null) return; foreach (var c in coroutines.ToArray()) if (c.routine == routine) StopCoroutine(c); }
        public void StopAllCoroutines() { if (coroutines == null) return; foreach (var c in coroutines) c.done = true; coroutines.Clear(); }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.Invokes.Add(new EngineLoop.PendingInvoke { target = this, method = methodName, at = Time.time + time, repeat = repeatRate });
        public void CancelInvoke() => EngineLoop.Invokes.RemoveAll(i => i.target == this);
        public void CancelInvoke(string methodName) => EngineLoop.Invokes.RemoveAll(i => i.target == this && i.method == methodName);
        public bool IsInvoking(string methodName) => EngineLoop.Invokes.Exists(i => i.target == this && i.method == methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until; public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction { readonly Func<bool> p; public WaitUntil(Func<bool> predicate) { p = predicate; } public override bool keepWaiting => !p(); }
    public sealed class WaitWhile : CustomYieldInstruction { readonly Func<bool> p; public WaitWhile(Func<bool> predicate) { p = predicate; } public override bool keepWaiting => p(); }

    // A running coroutine: the loop advances it once per frame after Update (or at end of frame / fixed step when it waits for those).
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object waiting;
        internal float waitUntil;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; stack.Push(routine); }

        internal bool Ready(EngineLoop.Phase phase)
        {
            switch (waiting)
            {
                case null: return phase == EngineLoop.Phase.Update;
                case WaitForSeconds _: return phase == EngineLoop.Phase.Update && Time.time >= waitUntil;
                case WaitForEndOfFrame _: return phase == EngineLoop.Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == EngineLoop.Phase.Fixed;
                case Coroutine c: return phase == EngineLoop.Phase.Update && c.done;
                default: return phase == EngineLoop.Phase.Update;
            }
        }
        internal void MoveNext()
        {
            waiting = null;
            while (!done && stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (!more) { stack.Pop(); continue; }
                var y = top.Current;
                if (y is CustomYieldInstruction cy) { if (cy.keepWaiting) { stack.Push(cy); return; } continue; }
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waiting = y;
                if (y is WaitForSeconds w) waitUntil = Time.time + w.seconds;
                return;
            }
            Finish();
        }
        void Finish() { done = true; owner.coroutines?.Remove(this); }
    }
}
