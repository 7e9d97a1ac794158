// Stand-in for the game's lobby visibility setting (namespace Core.Session): who may join the host's lobby; not the game's code.
namespace Core.Session
{
    public enum LobbyMode { Private, FriendsOnly, Public }

    public static class LobbyModes
    {
        // The value the host publishes as lobby data "sbg_lobbyMode".
        public static string ToLobbyData(LobbyMode mode) => mode == LobbyMode.Private ? "private" : mode == LobbyMode.FriendsOnly ? "friends" : "public";
    }
}
