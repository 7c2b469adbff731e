// Game stand-in (RoR2, RoR2.DLC3): effects, camera shakes, utilities, the body, master, survivor and entity state
// catalogs, and the game's own resources: its bodies with their masters, a projectile, an effect and the DLC3 mine pod.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using KinematicCharacterController;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin;
        public float scale = 1f;
        public Quaternion rotation = Quaternion.identity;
    }

    public static class EffectManager
    {
        /// <summary>
        /// In this stub the transmit flag is ignored and each effect is destroyed after a fixed two
        /// seconds; the game sends the effect to clients when transmit is true and leaves its
        /// lifetime to the effect prefab.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (effectPrefab == null)
                return;
            GameObject effect = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            effect.transform.localScale = Vector3.one * effectData.scale;
            Debug.Log($"effect spawned {effectPrefab.name} at {effectData.origin}, scale {effectData.scale:0.##}");
            UnityEngine.Object.Destroy(effect, 2f);
        }
    }

    public struct Wave
    {
        public float amplitude;
        public float frequency;
        public float cycleOffset;
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public Wave wave;
        public float duration;
        public float radius;
        public bool amplitudeTimeDecay;

        /// <summary>
        /// Nothing moves the camera in this stub: the emitter only stores and logs the wave, and
        /// its object is destroyed after the duration.
        /// </summary>
        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool amplitudeTimeDecay)
        {
            var shakeObject = new GameObject("ShakeEmitter");
            shakeObject.transform.position = position;
            ShakeEmitter emitter = shakeObject.AddComponent<ShakeEmitter>();
            emitter.wave = wave;
            emitter.duration = duration;
            emitter.radius = radius;
            emitter.amplitudeTimeDecay = amplitudeTimeDecay;
            Debug.Log($"camera shake at {position}: amplitude {wave.amplitude:0.##}, frequency {wave.frequency:0.##}, {duration:0.##}s, radius {radius:0.##}");
            Destroy(shakeObject, duration);
            return emitter;
        }
    }

    public static class Util
    {
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);
        /// <summary>
        /// The master argument is ignored in this stub, so a master's luck never rerolls the chance
        /// as it does in the game.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster = null) => percentChance > 0f && UnityEngine.Random.Range(0f, 100f) < percentChance;
    }

    public static class BodyCatalog
    {
        private static readonly List<GameObject> s_bodyPrefabs = new List<GameObject>();

        public static void Register(GameObject bodyPrefab)
        {
            if (s_bodyPrefabs.Contains(bodyPrefab))
                return;
            bodyPrefab.GetComponent<CharacterBody>().bodyIndex = (BodyIndex)s_bodyPrefabs.Count;
            s_bodyPrefabs.Add(bodyPrefab);
        }
    }

    public static class MasterCatalog
    {
        private static readonly List<GameObject> s_masterPrefabs = new List<GameObject>();

        public static void Register(GameObject masterPrefab)
        {
            if (!s_masterPrefabs.Contains(masterPrefab))
                s_masterPrefabs.Add(masterPrefab);
        }

        public static GameObject FindMasterForBody(GameObject bodyPrefab) => s_masterPrefabs.FirstOrDefault(m => m.GetComponent<CharacterMaster>().bodyPrefab == bodyPrefab);
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public string displayNameToken;
        public string outroFlavorToken;
    }

    public static class SurvivorCatalog
    {
        private static readonly List<SurvivorDef> s_survivorDefs = new List<SurvivorDef>();
        public static IEnumerable<SurvivorDef> allSurvivorDefs => s_survivorDefs;

        public static void Register(SurvivorDef def)
        {
            s_survivorDefs.Add(def);
            Debug.Log($"survivor registered {def.displayNameToken}: body {def.bodyPrefab?.name}, display {def.displayPrefab?.name}");
        }
    }

    public static class EntityStateCatalog
    {
        private static readonly List<Type> s_stateTypes = new List<Type>();
        public static bool IsRegistered(Type stateType) => s_stateTypes.Contains(stateType);

        public static void Register(Type stateType)
        {
            if (!s_stateTypes.Contains(stateType))
                s_stateTypes.Add(stateType);
        }
    }

    /// <summary>The game's own resources: its bodies, masters, projectiles and effects, by path.</summary>
    public static class LegacyResourcesAPI
    {
        private static Dictionary<string, UnityEngine.Object> s_resources;

        /// <summary>
        /// Only the paths GameContent builds exist in this stub, matched without regard to case;
        /// any other path, or an object that is not a T, gives null.
        /// </summary>
        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            if (s_resources == null)
                s_resources = GameContent.Build();
            return s_resources.TryGetValue(path.ToLowerInvariant(), out UnityEngine.Object resource) ? resource as T : null;
        }
    }

    internal static class GameContent
    {
        internal const int bodyLayer = 9;

        internal static Dictionary<string, UnityEngine.Object> Build()
        {
            var resources = new Dictionary<string, UnityEngine.Object>();
            void Add(string path, GameObject prefab) => resources[path.ToLowerInvariant()] = prefab;
            Add("Prefabs/CharacterBodies/CommandoBody", Body("CommandoBody", 110f, 12f, 7f, 0.5f, 1.8f));
            Add("Prefabs/CharacterBodies/LemurianBody", Body("LemurianBody", 80f, 11f, 6f, 1f, 2f));
            Add("Prefabs/CharacterBodies/BeetleBody", Body("BeetleBody", 80f, 12f, 6f, 1f, 1.5f));
            GameObject titan = Body("TitanBody", 1200f, 40f, 5f, 3f, 10f);
            titan.GetComponent<CharacterBody>().isChampion = true;
            Add("Prefabs/CharacterBodies/TitanBody", titan);
            GameObject worm = Body("MagmaWormBody", 2400f, 10f, 20f, 2f, 2f);
            worm.AddComponent<WormBodyPositions2>();
            worm.AddComponent<WormBodyPositionsDriver>();
            Add("Prefabs/CharacterBodies/MagmaWormBody", worm);
            GameObject minePod = Body("MinePodBody", 60f, 10f, 0f, 0.8f, 1.2f);
            DLC3.DLC3Content.BodyPrefabs.MinePodBody = minePod.GetComponent<CharacterBody>();
            Add("Prefabs/CharacterBodies/MinePodBody", minePod);
            foreach (GameObject body in resources.Values.OfType<GameObject>().ToArray())
            {
                BodyCatalog.Register(body);
                string masterName = body.name.Replace("Body", "MonsterMaster");
                GameObject master = GameObject.CreatePrefab(masterName);
                CharacterMaster characterMaster = master.AddComponent<CharacterMaster>();
                characterMaster.bodyPrefab = body;
                characterMaster.isBoss = body.name == "TitanBody";
                // Each master gets a bare BaseAI with no skill drivers, so its body stands still
                // until drivers are added; the game's monster masters come with their own drivers.
                master.AddComponent<BaseAI>();
                MasterCatalog.Register(master);
                Add("Prefabs/CharacterMasters/" + masterName, master);
            }
            Add("prefabs/projectiles/MageLightningBombProjectile", MageLightningBomb());
            Add("Prefabs/Effects/ImpactEffects/BeetleGuardGroundSlam", GameObject.CreatePrefab("BeetleGuardGroundSlam"));
            return resources;
        }

        /// <summary>The game's usual body layout: the body, a ModelBase child, the model with its hurt box under it.</summary>
        private static GameObject Body(string name, float health, float damage, float speed, float radius, float height)
        {
            GameObject bodyObject = GameObject.CreatePrefab(name);
            bodyObject.layer = bodyLayer;
            CharacterBody body = bodyObject.AddComponent<CharacterBody>();
            body.baseNameToken = name.Replace("Body", "").ToUpperInvariant() + "_BODY_NAME";
            body.baseMaxHealth = health;
            body.levelMaxHealth = health * 0.3f;
            body.baseDamage = damage;
            body.levelDamage = damage * 0.2f;
            body.baseMoveSpeed = speed;
            body.baseRegen = 0f;
            body.levelRegen = 0f;
            body.baseCrit = 0f;
            bodyObject.AddComponent<HealthComponent>();
            bodyObject.AddComponent<TeamComponent>();
            CapsuleCollider capsule = bodyObject.AddComponent<CapsuleCollider>();
            capsule.radius = radius;
            capsule.height = height;
            capsule.center = Vector3.up * (height * 0.5f);
            bodyObject.AddComponent<KinematicCharacterMotor>();
            bodyObject.AddComponent<CharacterMotor>();
            bodyObject.AddComponent<InputBankTest>();
            bodyObject.AddComponent<SetStateOnHurt>();
            EntityStateMachine bodyMachine = bodyObject.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.mainStateType = typeof(GenericCharacterMain);
            bodyObject.AddComponent<EntityStateMachine>().customName = "Weapon";
            SkillLocator locator = bodyObject.AddComponent<SkillLocator>();
            locator.primary = Slot(bodyObject, "Primary");
            locator.secondary = Slot(bodyObject, "Secondary");
            locator.utility = Slot(bodyObject, "Utility");
            locator.special = Slot(bodyObject, "Special");

            GameObject modelBase = GameObject.CreatePrefab("ModelBase");
            modelBase.transform.SetParent(bodyObject.transform, false);
            GameObject model = GameObject.CreatePrefab("mdl" + name.Replace("Body", ""));
            model.transform.SetParent(modelBase.transform, false);
            model.AddComponent<Animator>();
            HurtBoxGroup group = model.AddComponent<HurtBoxGroup>();
            GameObject hurtBoxObject = GameObject.CreatePrefab("HurtBox");
            hurtBoxObject.transform.SetParent(model.transform, false);
            hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;
            CapsuleCollider hurtCapsule = hurtBoxObject.AddComponent<CapsuleCollider>();
            hurtCapsule.radius = radius;
            hurtCapsule.height = height;
            hurtCapsule.center = Vector3.up * (height * 0.5f);
            HurtBox hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = bodyObject.GetComponent<HealthComponent>();
            hurtBox.hurtBoxGroup = group;
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;

            ModelLocator modelLocator = bodyObject.AddComponent<ModelLocator>();
            modelLocator.modelBaseTransform = modelBase.transform;
            modelLocator.modelTransform = model.transform;
            CharacterDirection direction = bodyObject.AddComponent<CharacterDirection>();
            direction.targetTransform = modelBase.transform;
            return bodyObject;
        }

        private static GenericSkill Slot(GameObject bodyObject, string slotName)
        {
            GenericSkill skill = bodyObject.AddComponent<GenericSkill>();
            skill.skillName = slotName;
            // The family is created empty, with no variants and no skill def for the slot, unlike
            // the game's skill families.
            skill.skillFamily = ScriptableObject.CreateInstance<Skills.SkillFamily>();
            skill.skillFamily.name = bodyObject.name + slotName + "Family";
            return skill;
        }

        /// <summary>The lightning bomb all the mod's projectiles are cloned from. Its zap controller starts disabled: only
        /// the Omega Blaster's projectile switches it on.</summary>
        private static GameObject MageLightningBomb()
        {
            GameObject projectile = GameObject.CreatePrefab("MageLightningBombProjectile");
            projectile.layer = LayerIndex.projectile.intVal;
            projectile.AddComponent<ProjectileController>().ghostPrefab = GameObject.CreatePrefab("MageLightningBombGhost");
            projectile.AddComponent<ProjectileDamage>();
            ProjectileSimple simple = projectile.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = 40f;
            ProjectileImpactExplosion impact = projectile.AddComponent<ProjectileImpactExplosion>();
            impact.blastRadius = 4f;
            impact.lifetime = simple.lifetime;
            projectile.AddComponent<SphereCollider>().radius = 0.5f;
            projectile.AddComponent<ProjectileProximityBeamController>().enabled = false;
            return projectile;
        }
    }
}

namespace RoR2.DLC3
{
    public static class DLC3Content
    {
        public static class BodyPrefabs
        {
            public static CharacterBody MinePodBody;
        }
    }
}
