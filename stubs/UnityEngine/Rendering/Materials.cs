// Stand-in for the Unity engine (Shader, Material, MaterialPropertyBlock, render enums): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum CullMode { Off, Front, Back }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
}

namespace UnityEngine
{
    // Shader.Find returns a shader of that name; the stand-in has no shader library, so every name is found.
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        Shader(string name) { this.name = name; }
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!byName.TryGetValue(name, out var s) || !Alive(s)) byName[name] = s = new Shader(name);
            return s;
        }
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) { id = ids.Count + 1; ids[name] = id; names[id] = name; }
            return id;
        }
        /// <summary>
        /// Every shader reports the Geometry queue (2000) in this stub, whereas Unity returns the
        /// queue the shader itself declares.
        /// </summary>
        public int renderQueue => (int)Rendering.RenderQueue.Geometry;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        int queue = -1;
        public Material(Shader shader) { this.shader = shader; Defaults(); }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            foreach (var kv in source.props) props[kv.Key] = kv.Value;
            foreach (var k in source.keywords) keywords.Add(k);
            foreach (var kv in source.tags) tags[kv.Key] = kv.Value;
            queue = source.queue;
        }
        internal override void OnCloned() { }
        void Defaults() { props["_Color"] = Color.white; props["_MainTex"] = null; }
        public Shader shader { get; set; }
        // Properties a material "has": the common ones plus any set on it (no shader source to read in the stand-in).
        public bool HasProperty(string nameId) => props.ContainsKey(nameId);
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public int renderQueue { get => queue >= 0 ? queue : shader?.renderQueue ?? 2000; set => queue = value; }
        public void SetColor(string n, Color c) => props[n] = c;
        public Color GetColor(string n) => props.TryGetValue(n, out var v) && v is Color c ? c : default;
        public void SetFloat(string n, float f) => props[n] = f;
        public void SetInt(string n, int i) => props[n] = (float)i;
        public void SetTexture(string n, Texture t) => props[n] = t;
        public Texture GetTexture(string n) => props.TryGetValue(n, out var v) ? v as Texture : null;
        public void EnableKeyword(string k) => keywords.Add(k);
        public void SetOverrideTag(string tag, string val) => tags[tag] = val;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public void SetColor(int id, Color c) => values[id] = c;
        internal void CopyFrom(MaterialPropertyBlock o) { values.Clear(); foreach (var kv in o.values) values[kv.Key] = kv.Value; }
    }
}
