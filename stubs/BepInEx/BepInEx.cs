// Stand-in for BepInEx's plugin base, attributes and loader (BepInEx is not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// An unparsable version string throws here when the attribute is read; BepInEx catches
        /// that and leaves Version null.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public static class Paths
    {
        static string _config;
        /// <summary>
        /// Defaults to the working directory and can be set; in BepInEx the path comes from the
        /// game's install folder and has no public setter.
        /// </summary>
        public static string ConfigPath { get => _config ?? Path.Combine(Environment.CurrentDirectory, "BepInEx", "config"); set => _config = value; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        internal static PluginInfo Pending;

        protected BaseUnityPlugin()
        {
            Info = Pending ?? new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>() };
            Pending = null;
            Info.Instance = this;
            // Passes true for saveOnInit, so a missing .cfg is written at once; BepInEx passes
            // false and writes it on the first Bind.
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.Metadata.GUID + ".cfg"), true);
            Logger = new ManualLogSource(Info.Metadata.Name);
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        static readonly ManualLogSource Log = new ManualLogSource("BepInEx");
        static GameObject _manager;

        /// <summary>
        /// Loads the given types directly, dependencies first, onto one shared object; BepInEx
        /// scans plugin assemblies on disk and also checks dependency minimum versions.
        /// </summary>
        public static List<BaseUnityPlugin> LoadPlugins(params Type[] pluginTypes)
        {
            var all = pluginTypes.ToDictionary(t => t.GetCustomAttribute<BepInPlugin>().GUID);
            var loaded = new List<BaseUnityPlugin>();
            var seen = new HashSet<string>();
            foreach (var type in pluginTypes) Load(type, all, seen, loaded);
            return loaded;
        }

        static bool Load(Type type, Dictionary<string, Type> all, HashSet<string> seen, List<BaseUnityPlugin> loaded)
        {
            var meta = type.GetCustomAttribute<BepInPlugin>();
            if (!seen.Add(meta.GUID)) return PluginInfos.ContainsKey(meta.GUID);
            foreach (var dep in type.GetCustomAttributes<BepInDependency>())
            {
                bool present = all.TryGetValue(dep.DependencyGUID, out var depType) ? Load(depType, all, seen, loaded) : PluginInfos.ContainsKey(dep.DependencyGUID);
                if (!present && (dep.Flags & BepInDependency.DependencyFlags.HardDependency) != 0)
                {
                    Log.LogError($"Could not load [{meta.Name} {meta.Version}] because it has missing dependencies: {dep.DependencyGUID}");
                    return false;
                }
            }
            var info = new PluginInfo { Metadata = meta };
            PluginInfos[meta.GUID] = info;
            if (_manager == null) _manager = new GameObject("BepInEx_Manager");
            try
            {
                BaseUnityPlugin.Pending = info;
                loaded.Add((BaseUnityPlugin)_manager.AddComponent(type));
                return true;
            }
            catch (Exception ex)
            {
                BaseUnityPlugin.Pending = null;
                PluginInfos.Remove(meta.GUID);
                Log.LogError($"Error loading [{meta.Name}]: {ex}");
                return false;
            }
        }

        public static void UnloadAll()
        {
            if (_manager != null) UnityEngine.Object.Destroy(_manager);
            _manager = null;
            PluginInfos.Clear();
        }
    }
}

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
