// Stand-in for the game's menu base (namespace UI): a menu is open or closed and holds its input modes while open; nothing is rendered.
using UnityEngine;

namespace UI
{
    public abstract class GameMenu<T> : SingletonBehaviour<T> where T : GameMenu<T>
    {
        bool open;
        protected abstract InputMode[] Modes { get; }
        public static bool IsOpen => HasInstance && Instance.open;

        public virtual void Open() { if (open) return; open = true; foreach (var m in Modes) InputManager.EnableMode(m); }
        public virtual void Close() { if (!open) return; open = false; for (int i = Modes.Length - 1; i >= 0; i--) InputManager.DisableMode(Modes[i]); }
        protected override void OnDestroy() { Close(); base.OnDestroy(); }

        // Builds the menu's object (kept across scenes).
        public static T Create(string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            DontDestroyOnLoad(go);
            return go.AddComponent<T>();
        }
    }
}
