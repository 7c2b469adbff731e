// Modding API stand-in (R2API, R2API.Utils, R2API.Networking, R2API.Networking.Interfaces): the API's plug-in, content
// added to the game's catalogs, prefab clones, the stat hook and a reflection call. The networking namespaces are
// placeholders the mod names in using lines and uses nothing from.
using System;
using System.Reflection;
using BepInEx;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    [BepInPlugin("com.bepis.r2api", "R2API", "5.0.0")]
    public class R2APIPlugin : BaseUnityPlugin
    {
        private void Awake() => Debug.Log("R2API ready");
    }

    public static class ContentAddition
    {
        public static bool AddBuffDef(BuffDef buffDef)
        {
            BuffCatalog.Register(buffDef);
            return true;
        }

        public static bool AddBody(GameObject bodyPrefab)
        {
            BodyCatalog.Register(bodyPrefab);
            return true;
        }

        public static bool AddMaster(GameObject masterPrefab)
        {
            MasterCatalog.Register(masterPrefab);
            return true;
        }

        public static bool AddSurvivorDef(SurvivorDef survivorDef)
        {
            SurvivorCatalog.Register(survivorDef);
            return true;
        }

        public static bool AddProjectile(GameObject projectilePrefab)
        {
            ProjectileCatalog.Register(projectilePrefab);
            return true;
        }

        public static bool AddEntityState(Type entityStateType, out bool wasAdded)
        {
            wasAdded = !EntityStateCatalog.IsRegistered(entityStateType);
            EntityStateCatalog.Register(entityStateType);
            return true;
        }
    }

    public static class PrefabAPI
    {
        /// <summary>A copy of the prefab that stays out of the scene, under the new name.</summary>
        public static GameObject InstantiateClone(GameObject prefab, string nameToSet, bool registerNetwork = true)
        {
            GameObject clone = GameObject.CopyPrefab(prefab);
            clone.name = nameToSet;
            return clone;
        }
    }

    /// <summary>R2API's hook on the body's stat recalculation: subscribers add to the stats.</summary>
    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs : EventArgs
        {
            public float healthAdd, healthMultAdd, regenAdd, armorAdd, damageAdd, damageMultAdd, critAdd, baseMoveSpeedAdd, moveSpeedMultAdd, attackSpeedMultAdd;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;

        public static void Raise(CharacterBody body, StatHookEventArgs args) => GetStatCoefficients?.Invoke(body, args);
    }
}

namespace R2API.Utils
{
    public static class Reflection
    {
        public static object InvokeMethod(object instance, string methodName, params object[] args)
        {
            MethodInfo method = instance.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method.Invoke(instance, args);
        }
    }
}

namespace R2API.Networking
{
    public static class NetworkingAPI { }
}

namespace R2API.Networking.Interfaces
{
    public interface INetMessage { }
}
