// Stand-in for the Unity engine (UnityEngine.Object): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int nextId;
        int instanceId = ++nextId;
        internal bool destroyed, destroyQueued;
        string objectName;
        public virtual string name { get => objectName ?? ""; set => objectName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override string ToString() => $"{name} ({GetType().Name})";
        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null), bn = ReferenceEquals(b, null);
            if (an && bn) return true;
            if (bn) return a.destroyed;
            if (an) return b.destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        // Destroy is deferred to the end of the frame (EngineLoop.Step); a delay counts in game time.
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj) || obj.destroyQueued) return;
            obj.destroyQueued = true;
            EngineLoop.QueueDestroy(obj, Time.time + Mathf.Max(0f, t));
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so assets are destroyed too, unlike
        /// Unity, which refuses to destroy an asset unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (Alive(obj)) obj.DestroyNow(); }
        internal virtual void DestroyNow() { destroyed = true; }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
            => FindObjectsByType(typeof(T), inactive, sortMode).Cast<T>().ToArray();
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) => FindObjectsByType(type, FindObjectsInactive.Exclude, sortMode);
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive inactive, FindObjectsSortMode sortMode)
        {
            var found = new List<Object>();
            bool include = inactive == FindObjectsInactive.Include;
            foreach (var go in EngineLoop.GameObjects)
            {
                if (!Alive(go) || !include && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                else if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
                    foreach (var c in go.components) if (Alive(c) && type.IsInstanceOfType(c)) found.Add(c);
            }
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                foreach (var o in EngineLoop.Assets) if (Alive(o) && type.IsInstanceOfType(o)) found.Add(o);
            if (sortMode == FindObjectsSortMode.InstanceID) found.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)CloneObject(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)CloneObject(original, null, false, position, rotation);

        // Shallow member copy of the object; containers it owns are copied in OnCloned.
        internal Object ShallowClone()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextId;
            copy.destroyed = copy.destroyQueued = false;
            return copy;
        }
        internal virtual void OnCloned() { }

        static Object CloneObject(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var copy = original.ShallowClone(); copy.OnCloned();
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) EngineLoop.Assets.Add(copy);
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = GameObject.CloneTree(go, map);
            clone.name = go.name + "(Clone)";
            // Kept inactive while placed and rewired, so Awake/OnEnable see the finished copy.
            bool active = clone.activeSelfField; clone.activeSelfField = false;
            var t = clone.transform;
            if (parent != null) t.SetParent(parent, worldStays);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            GameObject.RemapReferences(map);
            clone.activeSelfField = active;
            clone.Activate();
            return original is GameObject ? clone : map[original];
        }
    }
}
