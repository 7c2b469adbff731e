// Helper framework stand-in (NS_KingModUtilities, NS_KingModUtilities.Networking, KingEnums): the framework's plug-in,
// its helpers and colors, asset loading, shared assets and sounds, projectile registration, timers, and the last two
// namespaces as placeholders for the mod's using lines. Written from the mod's calls and comments.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace NS_KingModUtilities
{
    [BepInPlugin("com.Talnetix.KingModUtilities", "KingModUtilities", "1.0.0")]
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    public class MainPlugin : BaseUnityPlugin
    {
        public static ProjectileRegistrationManager s_projectileRegistrationManager;

        private void Awake()
        {
            s_projectileRegistrationManager = new ProjectileRegistrationManager();
            TransformationBank.LoadTransformations();
            DebugLog("KingModUtilities ready");
        }

        public static void DebugLog(string message) => Debug.Log("[KingModUtilities] " + message);

        /// <summary>Spawns the effect; it is destroyed after the duration, or stays with a negative one.</summary>
        public static GameObject SpawnFX(GameObject prefab, Vector3 position, Quaternion rotation, float duration = 2f)
        {
            if (prefab == null)
                return null;
            GameObject fx = Instantiate(prefab, position, rotation);
            fx.name = prefab.name;
            Debug.Log($"effect spawned {prefab.name} at {position}{(duration > 0f ? $" for {duration:0.##}s" : "")}");
            if (duration > 0f)
                Destroy(fx, duration);
            return fx;
        }

        public static void StopFX(GameObject fx)
        {
            if (fx == null)
                return;
            Debug.Log($"effect stopped {fx.name}");
            Destroy(fx);
        }

        public static void CreateCameraShake(Vector3 position, float duration, float radius, float amplitude, float frequency, float cycleOffset, bool amplitudeTimeDecay = true) =>
            ShakeEmitter.CreateSimpleShakeEmitter(position, new Wave { amplitude = amplitude, frequency = frequency, cycleOffset = cycleOffset }, duration, radius, amplitudeTimeDecay);

        public static string ColorText(string text, string hexColor) => $"<color={hexColor}>{text}</color>";

        public static string ColorToHex(Color color) =>
            "#" + string.Concat(new[] { color.r, color.g, color.b }.Select(c => ((int)Math.Round(Mathf.Clamp01(c) * 255f)).ToString("X2")));

        public static string CreateKiCostDescription(string kiCost) => ColorText("Costs " + kiCost + " Ki", "#03bcff");
        public static string CreatePercentKiCostDescription(float kiPercentCost) => ColorText("Costs " + KingUtil.MultToPercent(kiPercentCost).ToString("n0") + "% of max Ki", "#03bcff");
        public static string CreateDamageDescription(string damagePercent) => ColorText(damagePercent + "% damage", "#e5c962");

        /// <summary>The root or the first descendant with that name.</summary>
        public static Transform FindTransformRecursive(Transform root, string name) =>
            root == null ? null : root.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name);

        public static void PlayVoiceSoundEvent(GameObject source, uint soundId) => AkSoundEngine.PostEvent(soundId, source);

        public static void RegisterEntityStateUnique<T>() where T : EntityState => ContentAddition.AddEntityState(typeof(T), out bool _);
    }

    public static class KingUtil
    {
        public static float MultToPercent(float mult) => mult * 100f;
    }

    public static class CustomColors
    {
        public static readonly Color LegendaryGreen = new Color(0.2f, 1f, 0.35f);
        public static readonly Color KiBlue = new Color(0.01f, 0.74f, 1f);
    }

    /// <summary>The framework's own shared art: blank placeholders.</summary>
    public static class BaseAssets
    {
        public static readonly Sprite MeleeStrikeSkillIcon = Icon("MeleeStrikeSkillIcon");
        public static readonly Sprite MeleeSkillIcon = Icon("MeleeSkillIcon");
        public static readonly Sprite EnergySkillIcon = Icon("EnergySkillIcon");
        public static readonly Sprite KiChargeSkillIcon = Icon("KiChargeSkillIcon");
        public static readonly Sprite UtilitySkillIcon = Icon("UtilitySkillIcon");
        public static readonly Sprite TransformationSkillIcon = Icon("TransformationSkillIcon");
        public static readonly GameObject HitFX = GameObject.CreatePrefab("HitFX");
        public static readonly GameObject PrimaryAttackFX = GameObject.CreatePrefab("PrimaryAttackFX");
        public static readonly GameObject BlankGO = GameObject.CreatePrefab("BlankGO");

        private static Sprite Icon(string name) => new Sprite { name = name };
    }

    /// <summary>The framework's shared sound event IDs.</summary>
    public static class BaseSounds
    {
        public static readonly uint primary_swing_0 = 1000001;
        public static readonly uint primary_swing_1 = 1000002;
        public static readonly uint transmission = 1000003;
        public static readonly uint hits_medium = 1000004;
        public static readonly uint hits_large = 1000005;
        public static readonly uint transformation = 1000006;
        public static readonly uint explosion_0 = 1000007;
        public static readonly uint explosion_0_long = 1000008;
        public static readonly uint explosion_1 = 1000009;
        public static readonly uint prepare_move_1 = 1000010;
        public static readonly uint kamehameha_charge = 1000011;
        public static readonly uint kamehameha_fire = 1000012;
    }

    /// <summary>Loads a mod's embedded resources, from the assembly that asks.</summary>
    public static class AssetLoader
    {
        public static void LoadAssetBundle(string resourceName, ref AssetBundle bundle)
        {
            using (Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName))
                bundle = AssetBundle.LoadFromStream(stream);
            MainPlugin.DebugLog(bundle != null ? $"asset bundle {resourceName} loaded: {bundle.GetAllAssetNames().Length} assets" : $"asset bundle {resourceName} failed to load");
        }

        public static void LoadSoundBank(string resourceName)
        {
            using (Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    MainPlugin.DebugLog($"sound bank {resourceName} missing");
                    return;
                }
                var data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                AkSoundEngine.LoadBank(data, resourceName);
            }
        }

        /// <summary>The field gets the asset of that name and type, or null when the bundle or the asset is missing.</summary>
        public static void LoadAsset<T>(ref T asset, string assetName, AssetBundle bundle) where T : UnityEngine.Object
        {
            asset = bundle != null ? bundle.LoadAsset<T>(assetName) : null;
            if (asset == null)
                MainPlugin.DebugLog($"asset {assetName} ({typeof(T).Name}) not found");
        }
    }

    public class ProjectileRegistrationManager
    {
        /// <summary>Sets the collision radius and the blast radius, and what the projectile detonates on.</summary>
        public void InitProjectileImpactData(ref GameObject projectilePrefab, bool destroyOnWorld = true, float collisionRadius = 1f, float blastRadius = 1f, bool destroyOnEnemy = true)
        {
            projectilePrefab.GetComponent<SphereCollider>().radius = collisionRadius;
            ProjectileImpactExplosion impact = projectilePrefab.GetComponent<ProjectileImpactExplosion>();
            impact.blastRadius = blastRadius;
            impact.destroyOnWorld = destroyOnWorld;
            impact.destroyOnEnemy = destroyOnEnemy;
        }

        /// <summary>Puts the prefab into the game's projectile catalog under the name, with its damage type, ghost and explosion.</summary>
        public void CreateNewProjectile(string name, DamageType damageType, GameObject projectilePrefab, GameObject ghostFX, GameObject explosionFX)
        {
            projectilePrefab.name = name;
            projectilePrefab.GetComponent<ProjectileDamage>().damageType = damageType;
            projectilePrefab.GetComponent<ProjectileController>().ghostPrefab = ghostFX;
            projectilePrefab.GetComponent<ProjectileImpactExplosion>().impactEffect = explosionFX;
            ContentAddition.AddProjectile(projectilePrefab);
        }
    }

    /// <summary>Counts up to its duration while running: the tick callback runs each Update, the elapse callback once
    /// when the time is up (a repeating timer then starts over).</summary>
    public class Timer
    {
        private float m_duration;
        private float m_current;
        private bool m_running;
        private bool m_elapsed;
        private readonly Action m_onElapsed;
        private readonly Action m_onRestart;
        private readonly Action m_onTick;
        private readonly bool m_repeat;

        public Timer(float duration, Action onElapsed = null, Action onRestart = null, Action onTick = null, bool repeat = false)
        {
            m_duration = duration;
            m_onElapsed = onElapsed;
            m_onRestart = onRestart;
            m_onTick = onTick;
            m_repeat = repeat;
        }

        public void Restart()
        {
            m_current = 0f;
            m_running = true;
            m_elapsed = false;
            m_onRestart?.Invoke();
        }

        public void Update(float deltaTime)
        {
            if (!m_running)
                return;
            m_current += deltaTime;
            // Frame times add up with rounding, so a time within 1E-4 of the end counts as reached.
            if (m_current >= m_duration - 1E-4f)
                m_current = m_duration;
            m_onTick?.Invoke();
            if (m_running && m_current >= m_duration)
                Elapse();
        }

        /// <summary>Ends the timer now and runs the elapse callback; a repeating one starts over.</summary>
        public void Elapse()
        {
            m_elapsed = true;
            m_running = m_repeat;
            m_current = m_repeat ? 0f : m_duration;
            m_onElapsed?.Invoke();
        }

        /// <summary>Gives a running timer that much more time.</summary>
        public void AddCurrentTime(float time) => m_current -= time;

        public bool IsRunning() => m_running;
        public bool HasElapsed() => m_elapsed;
        public float GetRatioInverse() => m_duration <= 0f ? 1f : Mathf.Clamp01(m_current / m_duration);
        public float GetRatio() => 1f - GetRatioInverse();
    }
}

namespace NS_KingModUtilities.Networking
{
    /// <summary>A call the framework sends to every peer; in one process it acts at once. Nothing calls it, but the
    /// mod's using lines need a type in this namespace.</summary>
    public delegate void NetworkedCall();
}

namespace KingEnums
{
    /// <summary>The mod uses none of the values; the type keeps the namespace its using line names.</summary>
    public enum ESkillFamilySlot { }
}
