// Stand-in for the plug-in loader (BepInEx): the plug-in base class, its attribute and the log
// source, written from the mod's calls. The loading itself is done by the host (stubs/GameHost).
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
            this.Version = Version;
        }

        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private ManualLogSource logger;

        /// <summary>A log source named after the plug-in's BepInPlugin name.</summary>
        protected ManualLogSource Logger =>
            logger ?? (logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name));
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints "[Level : source] message" to the console.</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level} : {SourceName}] {data}");
    }
}
