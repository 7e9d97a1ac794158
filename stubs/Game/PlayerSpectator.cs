// Stand-in for the game's PlayerSpectator: plain replacement so RogueGolf runs without the game; not the game's code.
using Mirror;

public class PlayerSpectator : NetworkBehaviour
{
    bool isSpectating;
    public bool IsSpectating => isSpectating;
    public bool NetworkisSpectating { get => isSpectating; set => isSpectating = value; }
}
