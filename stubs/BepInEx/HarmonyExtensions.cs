// Stand-in for the BepInEx loader's Harmony fork member Harmony.UnpatchSelf: plain extension over the real Lib.Harmony so RogueGolf runs without the loader.
namespace HarmonyLib
{
    public static class HarmonyUnpatchSelfExtension
    {
        /// <summary>Removes every patch this Harmony instance made.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
