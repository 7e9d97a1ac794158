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
        public T GetComponent<T>() => go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);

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
        public void StopAllCoroutines() { if (coroutines == null) return; foreach (var c in coroutines) c.done = true; coroutines.Clear(); }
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
