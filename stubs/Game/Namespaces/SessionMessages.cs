// Stand-in for the game's session handshake (namespace Manager): a joining client names its Steam id, the host answers with its lobby; not the game's code.
using Mirror;

namespace Manager
{
    public struct SteamIdentityMessage : NetworkMessage { public ulong steamId; public string playerName; public string gameVersion; }
    public struct SteamLobbyMessage : NetworkMessage { public ulong lobbyId; }

    public static class SessionMessages
    {
        public static void RegisterSerializers()
        {
            Writer<SteamIdentityMessage>.write = (w, m) => { w.WriteULong(m.steamId); w.WriteString(m.playerName ?? ""); w.WriteString(m.gameVersion ?? ""); };
            Reader<SteamIdentityMessage>.read = r => new SteamIdentityMessage { steamId = r.ReadULong(), playerName = r.ReadString(), gameVersion = r.ReadString() };
            Writer<SteamLobbyMessage>.write = (w, m) => w.WriteULong(m.lobbyId);
            Reader<SteamLobbyMessage>.read = r => new SteamLobbyMessage { lobbyId = r.ReadULong() };
        }
    }
}
