// Stand-in for the Unity Input System (InputAction, input module): plain replacement so RogueGolf runs without the engine; nothing is rendered.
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
        }
        /// <summary>
        /// interactions, processors and expectedControlType are ignored in this stub, while the
        /// Input System applies them to the action.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        { this.name = name; this.type = type; if (binding != null) bindings.Add(binding); }
        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> started, performed, canceled;
        public void Enable() { if (enabled) return; enabled = true; enabledActions.Add(this); }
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
        public bool WasPressedThisFrame() => enabled && Controls.OfType<ButtonControl>().Any(b => b.wasPressedThisFrame);
        public bool WasReleasedThisFrame() => enabled && Controls.OfType<ButtonControl>().Any(b => b.wasReleasedThisFrame);
        internal static void Poll()
        {
            foreach (var a in enabledActions.ToArray())
            {
                // Callbacks fire only on button press and release, while the Input System also
                // performs Value and PassThrough actions when a bound control's value changes.
                if (a.WasPressedThisFrame()) { a.started?.Invoke(new CallbackContext { act = a, ph = InputActionPhase.Started }); a.performed?.Invoke(new CallbackContext { act = a, ph = InputActionPhase.Performed }); }
                if (a.WasReleasedThisFrame()) a.canceled?.Invoke(new CallbackContext { act = a, ph = InputActionPhase.Canceled });
            }
        }
        internal static void ResetAll() { foreach (var a in enabledActions.ToArray()) a.enabled = false; enabledActions.Clear(); }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : EventSystems.BaseInputModule
    {
    }
}

namespace UnityEngine.InputSystem
{
}
