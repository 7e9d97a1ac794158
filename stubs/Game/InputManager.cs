// Stand-in for the game's input modes: a plain stack of enabled modes (the top one is current); not the game's code.
using System;
using System.Collections.Generic;

[Flags]
public enum InputMode
{
    None = 0, Gameplay = 1 << 0, Pause = 1 << 1, MENU_GUI = 1 << 2, Settings = 1 << 3, COURSE_SETUP_GUI = 1 << 4,
    CONSOLE = 1 << 5, GUI = 1 << 6, PLUGIN_GUI = 1 << 7, InputField = 1 << 8, Rebinding = 1 << 9, GraphicOptions = 1 << 10,
    NetworkDisconnect = 1 << 11, NetworkPrivateMatchMenu = 1 << 12, SceneCutscene = 1 << 13, Splash = 1 << 14,
    HIDDEN_GAME = 1 << 15, HOLE_MAKER = 1 << 16, BAG = 1 << 17,
}

// Groups of modes tested together against InputManager.CurrentModeMask.
public static class InputModeMask
{
    public const InputMode TextInput = InputMode.InputField;
    public const InputMode Rebinding = InputMode.Rebinding;
    public const InputMode Menus = InputMode.MENU_GUI | InputMode.COURSE_SETUP_GUI | InputMode.GUI | InputMode.Settings | InputMode.Pause;
}

public static class InputManager
{
    static readonly List<InputMode> enabled = new List<InputMode> { InputMode.Gameplay };
    public static InputMode CurrentMode => enabled[enabled.Count - 1];
    public static InputMode CurrentModeMask { get { var mask = InputMode.None; foreach (var m in enabled) mask |= m; return mask; } }
    public static bool IsEnabled(InputMode mode) => enabled.Contains(mode);
    public static void EnableMode(InputMode mode) { if (mode == InputMode.None) return; enabled.Remove(mode); enabled.Add(mode); UpdateCursor(); }
    public static void DisableMode(InputMode mode) { if (mode != InputMode.Gameplay) enabled.Remove(mode); UpdateCursor(); }
    // Play captures the cursor (locked and hidden); any other mode on top frees it.
    internal static void UpdateCursor() { bool play = CurrentMode == InputMode.Gameplay; UnityEngine.Cursor.lockState = play ? UnityEngine.CursorLockMode.Locked : UnityEngine.CursorLockMode.None; UnityEngine.Cursor.visible = !play; }
    public static bool GameplayInputAllowed => CurrentMode == InputMode.Gameplay;
}
