// Stand-in for the BepInEx plug-in loader (BaseUnityPlugin, BepInPlugin, PluginInfo): plain replacement so RogueGolf runs without the loader.
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID; this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : null;
        }
        public string GUID { get; protected set; }
        public string Name { get; protected set; }
        public Version Version { get; protected set; }

        internal static BepInPlugin Of(Type type) => (BepInPlugin)type.GetCustomAttributes(typeof(BepInPlugin), false).FirstOrDefault()
            ?? throw new InvalidOperationException(type.FullName + " has no [BepInPlugin] attribute.");
    }

    /// <summary>
    /// This PluginInfo holds only metadata, instance, location and type name, while the BepInEx one
    /// also lists the plug-in's dependencies, processes and incompatibilities.
    /// </summary>
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        /// <summary>Path of the plug-in's dll.</summary>
        public string Location { get; internal set; }
        public string TypeName { get; internal set; }
        public override string ToString() => $"{Metadata.Name} {Metadata.Version}";
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = BepInPlugin.Of(GetType());
            var info = Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var known) && known.TypeName == GetType().FullName ? known : null;
            if (info == null) info = new PluginInfo { Metadata = metadata, TypeName = GetType().FullName, Location = GetType().Assembly.Location };
            info.Instance = this;
            Info = info;
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}
