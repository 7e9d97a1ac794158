// Stand-in for the game's PlayerId (the player's Steam guid and display name): plain replacement so RogueGolf runs without the game; not the game's code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;

public class PlayerId : NetworkBehaviour
{
    static readonly Dictionary<ulong, string> names = new Dictionary<ulong, string>();
    ulong guid;
    string playerNameLocal = "", playerNameNoRichText = "";

    public ulong Guid => guid;
    public ulong Networkguid { get => guid; set { if (guid == value) return; var old = guid; guid = value; SetDirty(); OnGuidChanged(old, value); } }
    public string PlayerName => playerNameLocal;
    public string PlayerNameNoRichText => playerNameNoRichText;

    public static void RememberName(ulong guid, string name) { lock (names) names[guid] = name ?? ""; }
    public void ServerSetGuid(ulong guid) => Networkguid = guid;

    // Clients get the guid with the name the server knows for it.
    public override void OnSerialize(NetworkWriter writer, bool initialState) { writer.WriteULong(guid); writer.WriteString(playerNameLocal); }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        var id = reader.ReadULong(); var name = reader.ReadString();
        if (!string.IsNullOrEmpty(name)) RememberName(id, name);
        Networkguid = id;
    }

    // Looks the name up for the new guid; rich-text tags are stripped for the plain copy.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnGuidChanged(ulong previousGuid, ulong currentGuid)
    {
        string name; lock (names) if (!names.TryGetValue(currentGuid, out name)) name = "Player " + (currentGuid % 10000);
        playerNameLocal = name;
        playerNameNoRichText = System.Text.RegularExpressions.Regex.Replace(name, "<[^>]*>", "");
    }
}
