// Stand-in for the game's pause menu, match setup menu, next-match countdown and developer console: plain open/closed state with their input modes; nothing is rendered.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using TMPro;
using UI;
using UI.Buttons;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// Escape opens it during play and closes it again.
public class PauseMenu : GameMenu<PauseMenu>
{
    [SerializeField] MenuButton resumeButton;
    public static Button ResumeButton => HasInstance ? Instance.resumeButton : null;
    protected override InputMode[] Modes => new[] { InputMode.Pause, InputMode.MENU_GUI };
    protected override void Awake()
    {
        base.Awake();
        resumeButton = MenuButton.Create(transform, "Resume");
        resumeButton.onClick.AddListener(Close);
    }
    void Update()
    {
        var keyboard = Keyboard.current;
        if (keyboard == null || !keyboard.escapeKey.wasPressedThisFrame) return;
        if (IsOpen && InputManager.CurrentMode == InputMode.MENU_GUI) Close();
        else if (!IsOpen && InputManager.CurrentMode == InputMode.Gameplay) Open();
    }
}

// The host's match rules screen (rules live on MatchSetupRules).
public class MatchSetupMenu : GameMenu<MatchSetupMenu>
{
    public static bool IsActive => IsOpen;
    protected override InputMode[] Modes => new[] { InputMode.Settings, InputMode.COURSE_SETUP_GUI };
}

// "Next hole in N" after a hole ends.
public class NextMatchCountdown : SingletonBehaviour<NextMatchCountdown>
{
    [SerializeField] TextMeshProUGUI label;
    double endTime; bool showing;
    public static bool IsShowing => HasInstance && Instance.showing;
    public static string Text => HasInstance && Instance.label != null ? Instance.label.text : "";
    protected override void Awake() { base.Awake(); label = gameObject.AddComponent<TextMeshProUGUI>(); }
    public static void Show(double networkEndTime) { if (!HasInstance) return; Instance.endTime = networkEndTime; Instance.showing = true; Instance.Refresh(); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Hide() { if (!HasInstance) return; Instance.showing = false; Instance.Refresh(); }
    void Update() { if (showing) Refresh(); }
    void Refresh() => label.text = showing ? "Next hole in " + Mathf.CeilToInt((float)System.Math.Max(0, endTime - NetworkTime.time)) : "";
    public static NextMatchCountdown Create() { var go = new GameObject("NextMatchCountdown", typeof(RectTransform)); DontDestroyOnLoad(go); return go.AddComponent<NextMatchCountdown>(); }
}

// The developer console: the back-quote key toggles it; typed lines go to the log of entered commands.
public class DevConsoleGui : SingletonBehaviour<DevConsoleGui>
{
    bool active;
    readonly List<string> lines = new List<string>();
    public static bool Active => HasInstance && Instance.active;
    public static IReadOnlyList<string> Lines => HasInstance ? Instance.lines : (IReadOnlyList<string>)new string[0];
    public int DrawnFrames { get; private set; }

    // Stand-in only: a host program opens and closes the console with these.
    public static void Show() { if (HasInstance && !Instance.active) { Instance.active = true; InputManager.EnableMode(InputMode.CONSOLE); } }
    public static void Hide() { if (HasInstance && Instance.active) { Instance.active = false; InputManager.DisableMode(InputMode.CONSOLE); } }
    public static void Submit(string line) { if (Active) Instance.lines.Add(line); }

    void Update()
    {
        var keyboard = Keyboard.current;
        if (keyboard != null && keyboard.backquoteKey.wasPressedThisFrame) { if (active) Hide(); else Show(); }
    }

    // Draws the console while open (nothing is rendered here: it counts the frames it would draw).
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnGUI() { if (active) DrawnFrames++; }

    public static DevConsoleGui Create() { var go = new GameObject("DevConsoleGui"); DontDestroyOnLoad(go); return go.AddComponent<DevConsoleGui>(); }
}
