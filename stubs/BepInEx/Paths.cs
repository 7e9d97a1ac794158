// Stand-in for the BepInEx plug-in loader (BepInEx.Paths): plain replacement so RogueGolf runs without the loader; the host program chooses the config folder.
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        /// <summary>Folder of the .cfg files; defaults to BepInEx/config under the working directory.</summary>
        public static string ConfigPath { get; private set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");

        /// <summary>Stand-in only: the host sets the config folder (created if missing) before loading plug-ins.</summary>
        public static void SetConfigPath(string path)
        {
            ConfigPath = Path.GetFullPath(path);
            Directory.CreateDirectory(ConfigPath);
        }
    }
}
