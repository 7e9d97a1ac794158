// Stand-in for the Unity engine (UnityEngine.GameObject): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true, dontDestroyOnLoad;
        internal Scene sceneField;
        /// <summary>
        /// Any int is stored as the layer in this stub, while Unity accepts only layers in the
        /// range 0 to 31 and logs an error otherwise.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform => components.Count > 0 ? components[0] as Transform : null;
        public Scene scene => transform.root.gameObject.dontDestroyOnLoad ? SceneManager.DontDestroyScene : transform.root.gameObject.sceneField;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Register(components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? new RectTransform() : new Transform());
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        GameObject(bool bare) { }
        void Register(Transform t)
        {
            sceneField = SceneManager.GetActiveScene();
            Attach(t);
            EngineLoop.GameObjects.Add(this);
        }
        void Attach(Component c) { c.go = this; components.Add(c); }

        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (activeSelfField == value || destroyed) return;
            activeSelfField = value;
            RefreshTree();
        }
        internal void RefreshTree()
        {
            foreach (var c in components.ToArray()) if (Alive(c)) c.RefreshActive();
            foreach (var child in transform.children.ToArray()) child.gameObject.RefreshTree();
        }
        internal void Activate() => RefreshTree();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (destroyed) throw new InvalidOperationException("AddComponent on a destroyed GameObject");
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform)) return ReplaceTransform();
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (activeInHierarchy) c.RefreshActive();
            return c;
        }
        RectTransform ReplaceTransform()
        {
            var old = transform; var rt = new RectTransform();
            rt.go = this; rt.CopyFrom(old); components[0] = rt;
            old.destroyed = true;
            return rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => Alive(c) && type.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => Alive(c) && c is T).Cast<T>().ToArray();

        IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var g in child.gameObject.Descendants(includeInactive)) yield return g;
        }
        internal IEnumerable<GameObject> Ancestors() { for (var t = transform; t != null; t = t.parent) yield return t.gameObject; }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive)
            => (includeInactive || activeInHierarchy ? Descendants(includeInactive) : new[] { this }).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Descendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive)
            => Ancestors().Where(g => includeInactive || g.activeInHierarchy).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        static string PathOf(GameObject g) => g.transform.parent == null ? g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name;

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            activeSelfField = false;
            foreach (var c in components.ToArray()) if (Alive(c)) { c.RefreshActive(); c.OnDestroying(wasActive); c.destroyed = true; }
            transform.parent?.children.Remove(transform);
            destroyed = true;
            EngineLoop.GameObjects.Remove(this);
        }
        internal void RemoveComponent(Component c)
        {
            if (c is Transform) return;
            bool wasActive = activeInHierarchy;
            c.destroyed = true; c.RefreshActive(); c.OnDestroying(wasActive);
            components.Remove(c);
        }

        // Instantiate: copies the tree (components by member copy) without running messages; Activate runs them afterwards.
        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(true) { name = src.name, layer = src.layer, tag = src.tag, activeSelfField = src.activeSelfField, hideFlags = src.hideFlags };
            go.sceneField = SceneManager.GetActiveScene();
            map[src] = go;
            foreach (var c in src.components)
            {
                if (!Alive(c)) continue;
                // Every field is copied here, private and non-serialized ones included, whereas
                // Unity's Instantiate copies only serialized fields; so a field Unity would not
                // serialize keeps the original's value on a clone in this stub instead of its
                // initial value.
                var copy = (Component)c.ShallowClone();
                copy.go = go; go.components.Add(copy); map[c] = copy;
                copy.OnCloned();
            }
            EngineLoop.GameObjects.Add(go);
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentField = go.transform; go.transform.children.Add(cc.transform);
            }
            return go;
        }
        // Fixes references into the copied tree; collections of non-engine types are copied so clone and original do not share them.
        internal static void RemapReferences(Dictionary<Object, Object> map)
        {
            object Map(object e) => e is Object eo && map.TryGetValue(eo, out var m) ? m : e;
            foreach (var copy in map.Values.OfType<Component>().ToArray())
                for (var t = copy.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool engine = f.DeclaringType.Assembly == typeof(Object).Assembly;
                        if (f.Name == nameof(Component.go) || engine && f.IsInitOnly || f.IsLiteral) continue;
                        var v = f.GetValue(copy);
                        if (v == null || v is string) continue;
                        if (v is Object o) { if (map.TryGetValue(o, out var m)) f.SetValue(copy, m); continue; }
                        if (engine) continue;
                        var vt = v.GetType();
                        if (v is Array arr)
                        {
                            var na = (Array)arr.Clone();
                            for (int i = 0; i < na.Length; i++) na.SetValue(Map(na.GetValue(i)), i);
                            f.SetValue(copy, na);
                        }
                        else if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            var nl = (IList)Activator.CreateInstance(vt);
                            foreach (var e in (IList)v) nl.Add(Map(e));
                            f.SetValue(copy, nl);
                        }
                        else if (vt.IsGenericType && (vt.GetGenericTypeDefinition() == typeof(Dictionary<,>) || vt.GetGenericTypeDefinition() == typeof(HashSet<>)))
                        {
                            var src = (IEnumerable)v; var nc = Activator.CreateInstance(vt);
                            if (nc is IDictionary nd) foreach (DictionaryEntry e in (IDictionary)v) nd[Map(e.Key)] = Map(e.Value);
                            else { var add = vt.GetMethod("Add"); foreach (var e in src) add.Invoke(nc, new[] { Map(e) }); }
                            f.SetValue(copy, nc);
                        }
                    }
        }
    }
}
