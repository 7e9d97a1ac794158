// Stand-in for the game's input bindings (PlayerInput, GameControls): plain replacement so RogueGolf runs without the game; not the game's code.
using UnityEngine.InputSystem;

public class GameControls
{
    public struct GameplayActions
    {
        readonly GameControls controls;
        public GameplayActions(GameControls controls) { this.controls = controls; }
        public InputAction Swing => controls.swing;
        public InputAction Move => controls.move;
        public InputAction Jump => controls.jump;
        public InputAction Dive => controls.dive;
        public InputAction UseItem => controls.useItem;
    }
    readonly InputAction swing = new InputAction("Swing", InputActionType.Button, "<Mouse>/leftButton");
    readonly InputAction move = new InputAction("Move", InputActionType.Value, "<Gamepad>/leftStick");
    readonly InputAction jump = new InputAction("Jump", InputActionType.Button, "<Keyboard>/space");
    readonly InputAction dive = new InputAction("Dive", InputActionType.Button, "<Keyboard>/leftCtrl");
    readonly InputAction useItem = new InputAction("UseItem", InputActionType.Button, "<Mouse>/rightButton");
    public GameplayActions Gameplay => new GameplayActions(this);
    public void Enable() { swing.Enable(); move.Enable(); jump.Enable(); dive.Enable(); useItem.Enable(); }
}

public static class PlayerInput
{
    static GameControls controls;
    public static GameControls Controls { get { if (controls == null) { controls = new GameControls(); controls.Enable(); } return controls; } }
}
