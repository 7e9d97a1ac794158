// Stand-in for the Unity engine (UnityEngine.ScriptableObject): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject() { EngineLoop.Assets.Add(this); }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.SendOptional(so, "Awake", null);
            EngineLoop.SendOptional(so, "OnEnable", null);
            return so;
        }
        internal override void DestroyNow() { if (destroyed) return; EngineLoop.SendOptional(this, "OnDisable", null); EngineLoop.SendOptional(this, "OnDestroy", null); destroyed = true; EngineLoop.Assets.Remove(this); }
    }
}
