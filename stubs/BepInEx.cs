// Stand-in for the BepInEx loader: plug-in attributes and metadata, log sources writing to standard output, and
// the chainloader's job of registering a plug-in type's info and creating the plug-in on its manager object.
// Also the loader's Harmony fork's UnpatchSelf, handed on to Lib.Harmony.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
        public Version Version { get; } = new(version);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency(string dependencyGuid, BepInDependency.DependencyFlags flags) : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; } = dependencyGuid;
        public DependencyFlags Flags { get; } = flags;
    }

    public sealed class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = [];
        public static GameObject ManagerObject { get; private set; }

        /// <summary>Registers the type's info, from its attribute or at the given version, then creates the plug-in
        /// on the manager object, which runs its Awake.</summary>
        public static void Load(Type pluginType, Version version = null)
        {
            var metadata = pluginType.GetCustomAttribute<BepInPlugin>();
            if (version != null) metadata = new BepInPlugin(metadata.GUID, metadata.Name, version.ToString());
            var info = PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata };
            if (!ManagerObject) ManagerObject = new GameObject("BepInEx_Manager");
            info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(pluginType);
        }
    }
}

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
