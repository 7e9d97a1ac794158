// Stand-in for the game's PlayerCosmetics: plain replacement so RogueGolf runs without the game; not the game's code.
using Mirror;

public class PlayerCosmetics : NetworkBehaviour
{
    string headCosmeticKey = "", hatCosmeticKey = "", bodyCosmeticKey = "", legsCosmeticKey = "", clubCosmeticKey = "", ballCosmeticKey = "";
    int skinColorIndex;
    public string NetworkheadCosmeticKey { get => headCosmeticKey; set => headCosmeticKey = value; }
    public string NetworkhatCosmeticKey { get => hatCosmeticKey; set => hatCosmeticKey = value; }
    public string NetworkbodyCosmeticKey { get => bodyCosmeticKey; set => bodyCosmeticKey = value; }
    public string NetworklegsCosmeticKey { get => legsCosmeticKey; set => legsCosmeticKey = value; }
    public string NetworkclubCosmeticKey { get => clubCosmeticKey; set => clubCosmeticKey = value; }
    public string NetworkballCosmeticKey { get => ballCosmeticKey; set => ballCosmeticKey = value; }
    public int NetworkskinColorIndex { get => skinColorIndex; set => skinColorIndex = value; }
}
