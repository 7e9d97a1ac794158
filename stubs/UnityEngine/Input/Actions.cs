// Stand-in for the Unity Input System (InputAction, InputActionMap, input module): plain replacement so RogueGolf runs without the engine; nothing is rendered.
// An action is bound to one control path such as "<Keyboard>/space" or "<Mouse>/position".
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public sealed class InputAction
    {
        static readonly List<InputAction> enabledActions = new List<InputAction>();
        readonly List<string> bindings = new List<string>();
        public struct CallbackContext
        {
            internal InputAction act; internal InputActionPhase ph;
            public InputAction action => act;
            public InputActionPhase phase => ph;
            public bool started => ph == InputActionPhase.Started;
            public bool performed => ph == InputActionPhase.Performed;
            public bool canceled => ph == InputActionPhase.Canceled;
            public InputControl control => act.activeControl;
            public T ReadValue<T>() where T : struct => act.ReadValue<T>();
            public bool ReadValueAsButton() => act.IsPressed();
        }
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        { this.name = name; this.type = type; if (binding != null) bindings.Add(binding); }
        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<string> bindingPaths => bindings;
        public event Action<CallbackContext> started, performed, canceled;
        public void AddBinding(string path) => bindings.Add(path);
        public void Enable() { if (enabled) return; enabled = true; enabledActions.Add(this); }
        public void Disable() { if (!enabled) return; enabled = false; enabledActions.Remove(this); }
        IEnumerable<InputControl> Controls => bindings.Select(InputSystem.Resolve).Where(c => c != null);
        public InputControl activeControl => Controls.FirstOrDefault(c => c is ButtonControl b ? b.isPressed || b.wasPressedThisFrame : c is Vector2Control v && v.ReadValue() != Vector2.zero) ?? Controls.FirstOrDefault();
        public T ReadValue<T>() where T : struct
        {
            if (!enabled) return default;
            var c = activeControl; var v = c?.ReadValueAsObject();
            if (v is T t) return t;
            if (typeof(T) == typeof(bool) && v is float f) return (T)(object)(f >= 0.5f);
            return default;
        }
        public object ReadValueAsObject() => enabled ? activeControl?.ReadValueAsObject() : null;
        public bool IsPressed() => enabled && Controls.OfType<ButtonControl>().Any(b => b.isPressed);
        public bool WasPressedThisFrame() => enabled && Controls.OfType<ButtonControl>().Any(b => b.wasPressedThisFrame);
        public bool WasReleasedThisFrame() => enabled && Controls.OfType<ButtonControl>().Any(b => b.wasReleasedThisFrame);
        public bool WasPerformedThisFrame() => WasPressedThisFrame();
        public bool triggered => WasPressedThisFrame();
        internal static void Poll()
        {
            foreach (var a in enabledActions.ToArray())
            {
                if (a.WasPressedThisFrame()) { a.started?.Invoke(new CallbackContext { act = a, ph = InputActionPhase.Started }); a.performed?.Invoke(new CallbackContext { act = a, ph = InputActionPhase.Performed }); }
                if (a.WasReleasedThisFrame()) a.canceled?.Invoke(new CallbackContext { act = a, ph = InputActionPhase.Canceled });
            }
        }
        internal static void ResetAll() { foreach (var a in enabledActions.ToArray()) a.enabled = false; enabledActions.Clear(); }
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> list = new List<InputAction>();
        public InputActionMap(string name = null) { this.name = name; }
        public string name { get; }
        public bool enabled { get; private set; }
        public IReadOnlyList<InputAction> actions => list;
        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        { var a = new InputAction(name, type, binding) { actionMap = this }; list.Add(a); if (enabled) a.Enable(); return a; }
        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false)
            => list.FirstOrDefault(a => a.name == nameOrId) ?? (throwIfNotFound ? throw new ArgumentException("No action " + nameOrId) : null);
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);
        public void Enable() { enabled = true; foreach (var a in list) a.Enable(); }
        public void Disable() { enabled = false; foreach (var a in list) a.Disable(); }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : EventSystems.BaseInputModule
    {
        public bool deselectOnBackgroundClick { get; set; } = true;
        public InputActionReference point { get; set; }
        public InputActionReference leftClick { get; set; }
        public InputActionReference submit { get; set; }
        public InputActionReference cancel { get; set; }
        public InputActionReference move { get; set; }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; set; }
        public static InputActionReference Create(InputAction action) { var r = CreateInstance<InputActionReference>(); r.action = action; return r; }
    }
}
