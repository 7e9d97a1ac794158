// Stand-in for the BepInEx plug-in loader (BepInEx.Bootstrap.Chainloader): plain replacement so RogueGolf runs without the loader; loads a plug-in dll into the engine stand-in the way the loader does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("BepInEx");
        static GameObject manager;

        /// <summary>Loaded plug-ins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// Stand-in only: loads the dll, finds its [BepInPlugin] class, adds it to the manager object (so its Awake runs) and
        /// records it in PluginInfos. Returns the running instance; a GUID already loaded returns the loaded one.
        /// </summary>
        public static BaseUnityPlugin LoadPlugin(string dllPath)
        {
            var path = System.IO.Path.GetFullPath(dllPath);
            Type[] types;
            try { types = Assembly.LoadFrom(path).GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var type = types.FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.IsDefined(typeof(BepInPlugin), false))
                ?? throw new InvalidOperationException("No [BepInPlugin] class in " + path);
            var metadata = BepInPlugin.Of(type);
            if (PluginInfos.TryGetValue(metadata.GUID, out var loaded) && loaded.Instance)
            {
                Log.LogWarning($"Skipping [{loaded}]: already loaded");
                return loaded.Instance;
            }
            var info = new PluginInfo { Metadata = metadata, Location = path, TypeName = type.FullName };
            PluginInfos[metadata.GUID] = info;
            if (!manager) { manager = new GameObject("BepInEx_Manager"); UnityEngine.Object.DontDestroyOnLoad(manager); }
            Log.LogInfo($"Loading [{info}]");
            try { manager.AddComponent(type); }
            catch (Exception e) { PluginInfos.Remove(metadata.GUID); Log.LogError($"Error loading [{info}]: {e}"); throw; }
            return info.Instance;
        }

        /// <summary>Stand-in only: destroys the plug-in's component (its OnDestroy runs) and forgets it.</summary>
        public static bool UnloadPlugin(string guid)
        {
            if (!PluginInfos.TryGetValue(guid, out var info)) return false;
            PluginInfos.Remove(guid);
            if (info.Instance) UnityEngine.Object.DestroyImmediate(info.Instance);
            Log.LogInfo($"Unloaded [{info}]");
            return true;
        }
    }
}
