// Plug-in loader stand-in (BepInEx, BepInEx.Configuration): plug-ins found by [BepInPlugin] in the assemblies it is
// given, loaded in [BepInDependency] order; a plug-in whose hard dependency is missing is not loaded.
// BepInEx.Configuration is a placeholder the mod names in using lines and uses nothing from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string dependencyGUID, DependencyFlags flags = DependencyFlags.HardDependency)
        {
            DependencyGUID = dependencyGUID;
            Flags = flags;
        }
    }

    /// <summary>
    /// Empty in this stub, while BepInEx's BaseUnityPlugin gives each plug-in Config, Logger and
    /// Info.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour { }

    public static class Chainloader
    {
        /// <summary>
        /// The values are the plug-in components themselves; in BepInEx they are PluginInfo
        /// records.
        /// </summary>
        public static readonly Dictionary<string, BaseUnityPlugin> PluginInfos = new Dictionary<string, BaseUnityPlugin>();
        private static GameObject s_manager;

        /// <summary>Loads every plug-in of the assemblies once its dependencies are loaded.</summary>
        public static void LoadPlugins(params Assembly[] assemblies)
        {
            var pending = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null)
                .ToList();
            if (s_manager == null)
                s_manager = new GameObject("BepInEx_Manager");
            for (bool progress = true; progress;)
            {
                progress = false;
                foreach (Type type in pending.ToArray())
                {
                    var hardDependencies = type.GetCustomAttributes<BepInDependency>().Where(d => d.Flags == BepInDependency.DependencyFlags.HardDependency).ToArray();
                    if (!hardDependencies.All(d => PluginInfos.ContainsKey(d.DependencyGUID)))
                        continue;
                    pending.Remove(type);
                    progress = true;
                    BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
                    Debug.Log($"loader: loading [{info.Name} {info.Version}] ({info.GUID})");
                    PluginInfos[info.GUID] = (BaseUnityPlugin)s_manager.AddComponent(type);
                }
            }
            foreach (Type type in pending)
            {
                string missing = string.Join(", ", type.GetCustomAttributes<BepInDependency>().Select(d => d.DependencyGUID).Where(g => !PluginInfos.ContainsKey(g)));
                Debug.Log($"loader: could not load [{type.GetCustomAttribute<BepInPlugin>().Name}] because it has missing dependencies: {missing}");
            }
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Empty in this stub, while BepInEx's ConfigFile binds and saves entries.
    /// </summary>
    public class ConfigFile { }
}
