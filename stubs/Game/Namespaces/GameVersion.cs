// Stand-in for the game's shared version constants (namespace SharedAssembly): the build a client must match to join; not the game's code.
namespace SharedAssembly
{
    public static class GameVersion
    {
        public const string Current = "standin-1.0";
        public static bool IsCompatible(string other) => other == Current;
    }
}
