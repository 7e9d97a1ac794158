// Stand-in for the Unity Input System (devices and controls): plain replacement so RogueGolf runs without the engine; nothing is rendered.
// A driver presses keys/buttons for one frame (Press, Click) or holds them (Hold/Release); EngineLoop.Step clears one-frame presses after the frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Input devices are modelled as lists of named controls whose values change only through
    /// driver calls such as Press, Click and MoveTo. InputSystem keeps the device list, and its
    /// EndFrame walks every control so that one-frame presses and deltas expire.
    /// </summary>
    public abstract class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        public abstract object ReadValueAsObject();
        internal virtual void EndFrame() { }
    }
    public abstract class InputControl<T> : InputControl where T : struct
    {
        public abstract T ReadValue();
        public override object ReadValueAsObject() => ReadValue();
    }

    public abstract class InputDevice : InputControl
    {
        internal readonly List<InputControl> controls = new List<InputControl>();
        public bool added { get; internal set; }
        public int deviceId { get; internal set; }
        public override object ReadValueAsObject() => null;
        protected T Add<T>(T c, string controlName) where T : InputControl { c.name = controlName; c.device = this; controls.Add(c); return c; }
        internal override void EndFrame() { foreach (var c in controls) c.EndFrame(); }
        /// <summary>
        /// A name that matches no control gives null here, unlike Unity, whose indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public InputControl this[string controlName] => controls.FirstOrDefault(c => string.Equals(c.name, controlName, StringComparison.OrdinalIgnoreCase));
    }

    public partial class Keyboard : InputDevice
    {
        readonly KeyControl[] keys;
        public static Keyboard current => InputSystem.Current<Keyboard>();
        public Keyboard()
        {
            name = "Keyboard";
            var all = (Key[])Enum.GetValues(typeof(Key));
            keys = new KeyControl[all.Max(k => (int)k) + 1];
            foreach (var k in all) if (k != Key.None && keys[(int)k] == null) keys[(int)k] = Add(new KeyControl { keyCode = k }, KeyName(k));
            anyKey = Add(new AnyKeyControl(this), "anyKey");
        }
        static string KeyName(Key k) { var n = k.ToString(); if (n.StartsWith("Digit")) return n.Substring(5); return char.ToLowerInvariant(n[0]) + n.Substring(1); }
        public KeyControl this[Key key] => key == Key.None ? throw new ArgumentOutOfRangeException(nameof(key)) : keys[(int)key];
        public ButtonControl anyKey { get; }
        internal IEnumerable<KeyControl> AllKeys => keys.Where(k => k != null);
        /// <summary>Stand-in only: the key is pressed this frame and released the next.</summary>
        public void Press(Key key) => this[key].Press(true);
        sealed class AnyKeyControl : ButtonControl
        {
            readonly Keyboard kb; public AnyKeyControl(Keyboard kb) { this.kb = kb; }
            public override bool isPressed => kb.AllKeys.Any(k => k.isPressed);
            public override bool wasPressedThisFrame => kb.AllKeys.Any(k => k.wasPressedThisFrame);
            public override bool wasReleasedThisFrame => kb.AllKeys.Any(k => k.wasReleasedThisFrame);
        }
    }

    public abstract class Pointer : InputDevice
    {
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public ButtonControl press { get; }
        protected Pointer() { position = Add(new Vector2Control(), "position"); delta = Add(new Vector2Control(), "delta"); press = Add(new ButtonControl(), "press"); }
    }

    public class Mouse : Pointer
    {
        public static Mouse current => InputSystem.Current<Mouse>();
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public ButtonControl forwardButton { get; }
        public ButtonControl backButton { get; }
        public Vector2Control scroll { get; }
        public Mouse()
        {
            name = "Mouse";
            leftButton = Add(new ButtonControl(), "leftButton"); rightButton = Add(new ButtonControl(), "rightButton"); middleButton = Add(new ButtonControl(), "middleButton");
            forwardButton = Add(new ButtonControl(), "forwardButton"); backButton = Add(new ButtonControl(), "backButton"); scroll = Add(new Vector2Control(), "scroll");
        }
        /// <summary>Stand-in only: moves the pointer (screen pixels, origin bottom-left) and clicks the left button for one frame.</summary>
        public void Click(Vector2 screenPosition) { MoveTo(screenPosition); leftButton.Press(true); press.Press(true); }
        /// <summary>Stand-in only: moves the pointer; delta holds the move for this frame.</summary>
        public void MoveTo(Vector2 screenPosition) { delta.Set(screenPosition - position.ReadValue(), true); position.Set(screenPosition, false); }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current => InputSystem.Current<Gamepad>();
        public ButtonControl buttonSouth { get; } public ButtonControl buttonEast { get; } public ButtonControl buttonWest { get; } public ButtonControl buttonNorth { get; }
        public ButtonControl startButton { get; } public ButtonControl selectButton { get; }
        public ButtonControl leftShoulder { get; } public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; } public ButtonControl rightTrigger { get; }
        public ButtonControl leftStickButton { get; } public ButtonControl rightStickButton { get; }
        public DpadControl dpad { get; }
        public StickControl leftStick { get; } public StickControl rightStick { get; }
        public Gamepad()
        {
            name = "Gamepad";
            buttonSouth = Add(new ButtonControl(), "buttonSouth"); buttonEast = Add(new ButtonControl(), "buttonEast"); buttonWest = Add(new ButtonControl(), "buttonWest"); buttonNorth = Add(new ButtonControl(), "buttonNorth");
            startButton = Add(new ButtonControl(), "start"); selectButton = Add(new ButtonControl(), "select");
            leftShoulder = Add(new ButtonControl(), "leftShoulder"); rightShoulder = Add(new ButtonControl(), "rightShoulder");
            leftTrigger = Add(new ButtonControl(), "leftTrigger"); rightTrigger = Add(new ButtonControl(), "rightTrigger");
            leftStickButton = Add(new ButtonControl(), "leftStickPress"); rightStickButton = Add(new ButtonControl(), "rightStickPress");
            dpad = Add(new DpadControl(), "dpad"); leftStick = Add(new StickControl(), "leftStick"); rightStick = Add(new StickControl(), "rightStick");
            foreach (var c in new[] { dpad.up, dpad.down, dpad.left, dpad.right }) { c.device = this; controls.Add(c); }
        }
    }

    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected, Enabled, Disabled, UsageChanged, ConfigurationChanged }

    public static class InputSystem
    {
        static readonly List<InputDevice> list = new List<InputDevice>();
        static int nextId = 1;
        static bool defaults;
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;
        public static string version => "1.8.0";
        static InputSystem() { EngineLoop.Resetting += () => { foreach (var d in list) d.added = false; list.Clear(); defaults = false; InputAction.ResetAll(); }; }
        /// <summary>
        /// Unlike Unity, which adds the devices it detects, the first access to devices, a current
        /// property or AddDevice registers one Keyboard and one Mouse. A Gamepad exists only once
        /// it is added.
        /// </summary>
        static void EnsureDefaults()
        {
            if (defaults) return; defaults = true;
            AddDevice(new Keyboard()); AddDevice(new Mouse());
        }
        public static IReadOnlyList<InputDevice> devices { get { EnsureDefaults(); return list; } }
        internal static T Current<T>() where T : InputDevice { EnsureDefaults(); return list.OfType<T>().LastOrDefault(); }
        public static void AddDevice(InputDevice device)
        {
            EnsureDefaults(); if (list.Contains(device)) return;
            device.added = true; device.deviceId = nextId++; list.Add(device); onDeviceChange?.Invoke(device, InputDeviceChange.Added);
        }
        /// <summary>
        /// This does nothing here, unlike Unity, where it processes queued input events.
        /// </summary>
        public static void Update() { }
        // Called by EngineLoop at the start and the end of every frame.
        internal static void BeginFrame() { if (defaults) InputAction.Poll(); }
        internal static void EndFrame() { foreach (var d in list) d.EndFrame(); }
        internal static InputControl Resolve(string binding)
        {
            if (string.IsNullOrEmpty(binding) || !binding.StartsWith("<")) return null;
            int close = binding.IndexOf('>'); if (close < 0) return null;
            var layout = binding.Substring(1, close - 1); var controlPath = binding.Substring(close + 1).TrimStart('/');
            var device = devices.LastOrDefault(d => d.name == layout || layout == "Pointer" && d is Pointer);
            return device?[controlPath];
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        bool down, pressedNow, releasedNow, auto;
        public virtual bool isPressed => down;
        public virtual bool wasPressedThisFrame => pressedNow;
        public virtual bool wasReleasedThisFrame => releasedNow;
        public override float ReadValue() => isPressed ? 1f : 0f;
        internal void Press(bool oneFrame) { if (!down) pressedNow = true; down = true; auto = oneFrame; }
        internal override void EndFrame()
        {
            pressedNow = releasedNow = false;
            if (auto) { auto = false; down = false; releasedNow = true; }
        }
    }
    public class KeyControl : ButtonControl { public Key keyCode { get; internal set; } }
    public class Vector2Control : InputControl<Vector2>
    {
        Vector2 value; bool oneFrame;
        /// <summary>
        /// Each read of x or y builds a new unnamed AxisControl with no device, unlike Unity, which
        /// returns the same child control every time.
        /// </summary>
        public AxisControl x => new AxisControl(() => value.x);
        public AxisControl y => new AxisControl(() => value.y);
        public override Vector2 ReadValue() => value;
        internal void Set(Vector2 v, bool forOneFrame) { value = v; oneFrame = forOneFrame; }
        internal override void EndFrame() { if (oneFrame) { value = Vector2.zero; oneFrame = false; } }
    }
    /// <summary>
    /// This has no up, down, left or right child controls, unlike Unity's StickControl.
    /// </summary>
    public class StickControl : Vector2Control
    {
    }
    public class AxisControl : InputControl<float>
    {
        readonly Func<float> read; public AxisControl() { read = () => 0; } internal AxisControl(Func<float> read) { this.read = read; }
        public override float ReadValue() => read();
    }
    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; } = new ButtonControl { name = "up" };
        public ButtonControl down { get; } = new ButtonControl { name = "down" };
        public ButtonControl left { get; } = new ButtonControl { name = "left" };
        public ButtonControl right { get; } = new ButtonControl { name = "right" };
        public override Vector2 ReadValue() => new Vector2((right.isPressed ? 1 : 0) - (left.isPressed ? 1 : 0), (up.isPressed ? 1 : 0) - (down.isPressed ? 1 : 0));
    }
}
