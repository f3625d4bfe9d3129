// Stand-in for the plugin loader (BepInEx): the plugin attribute, the plugin base class with its
// Info and Logger, and UnpatchSelf, which the loader's own Harmony build has and the NuGet one lacks.
using System;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public class PluginInfo
    {
        /// <summary>The path of the plugin's assembly.</summary>
        public string Location;
    }

    public class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string source) => this.source = source;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{source}] {data}");
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info => new PluginInfo { Location = GetType().Assembly.Location };

        protected ManualLogSource Logger => new ManualLogSource(((BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))).Name);
    }
}

namespace HarmonyLib
{
    public static class LoaderHarmonyExtensions
    {
        /// <summary>Removes every patch this Harmony instance made.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
