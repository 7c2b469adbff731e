// Helper framework stand-in (NS_KingModUtilities): the components the framework puts on a character's body: ki and
// the ki-cost skill, "networked" calls, bonus stats, the ultimate slot, duo requests, each form's ultimate, the
// effect scaler, the projectile's end effects and the screen's colour grade.
using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace NS_KingModUtilities
{
    /// <summary>Init runs once the body is ready (spawned by a master); InternalUpdate runs every frame after.</summary>
    public class CharacterModComponent : MonoBehaviour
    {
        private bool m_initialized;

        public CharacterBody GetCharacterBody() => GetComponent<CharacterBody>();

        public virtual void Init() => m_initialized = true;

        protected virtual void InternalUpdate() { }

        private void Update()
        {
            if (!m_initialized)
            {
                CharacterBody body = GetCharacterBody();
                if (body == null || body.master == null)
                    return;
                Init();
            }
            InternalUpdate();
        }
    }

    public class KiHandler : CharacterModComponent
    {
        private float m_currentKi;
        private float m_maxKi;
        private float m_kiCap;
        private bool m_lockCurrentKi;

        public float GetCurrentKi() => m_currentKi;
        public float GetMaxKi() => m_maxKi;
        public float GetKiCap() => m_kiCap;

        /// <summary>Max ki is chosen so that a bar charged to its cap pays the dearest ki cost among the body's skills.</summary>
        public override void Init()
        {
            float dearest = GetComponents<GenericSkill>().Where(s => s.skillFamily != null)
                .SelectMany(s => s.skillFamily.variants).Select(v => v.skillDef).OfType<KiSkillDef>().Select(d => d.kiCost).DefaultIfEmpty(100f).Max();
            // With a max of 1, the cap a subclass sets in OnMaxKiSet is its ratio of cap to max ki.
            m_maxKi = 1f;
            OnMaxKiSet();
            m_maxKi = Mathf.Max(100f, dearest / (m_kiCap / m_maxKi));
            OnMaxKiSet();
            m_currentKi = m_maxKi;
            base.Init();
        }

        protected virtual void OnMaxKiSet() => m_kiCap = m_maxKi;

        public void SetKiCap(float cap) => m_kiCap = cap;

        public void AddCurrentKi(float amount)
        {
            if (m_lockCurrentKi)
                return;
            m_currentKi = Mathf.Clamp(m_currentKi + amount, 0f, m_kiCap);
        }

        /// <summary>Adds that percent of max ki.</summary>
        public void RefillKi(float percent) => AddCurrentKi(m_maxKi * percent / 100f);

        public void SetLockCurrentKi(bool locked)
        {
            if (locked != m_lockCurrentKi)
                Debug.Log($"ki {(locked ? "locked" : "unlocked")} {name}");
            m_lockCurrentKi = locked;
        }
        public bool IsKiEmpty() => m_currentKi <= 0f;
        public bool IsKiOverflowing() => m_currentKi > m_maxKi;

        public virtual Color GetKiBarOverflowColour() => CustomColors.KiBlue;

        /// <summary>A player's body is its owner's; any other body is the server's.</summary>
        public bool IsAuthority() => GetCharacterBody()?.master != null && (GetCharacterBody().master.isPlayer || NetworkServer.active);
        public bool IsServerDoppelganger() => NetworkServer.active && GetCharacterBody()?.master != null && !GetCharacterBody().master.isPlayer;

        public string Describe() =>
            $"ki {m_currentKi:0.#}/{m_maxKi:0.#} cap {m_kiCap:0.#}{(IsKiOverflowing() ? " overflow " + MainPlugin.ColorToHex(GetKiBarOverflowColour()) : "")}";
    }

    /// <summary>A skill that costs ki: a fixed amount, or a percent of max ki. It refuses when the ki is short.</summary>
    public class KiSkillDef : SkillDef
    {
        public float kiCost;
        public float percentKiCost;

        public float GetKiCost(KiHandler ki) => kiCost + (ki != null ? ki.GetMaxKi() * percentKiCost : 0f);

        public override bool CanExecute(GenericSkill skillSlot)
        {
            KiHandler ki = skillSlot.GetComponent<KiHandler>();
            return base.CanExecute(skillSlot) && (ki == null || ki.GetCurrentKi() >= GetKiCost(ki));
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            KiHandler ki = skillSlot.GetComponent<KiHandler>();
            ki?.AddCurrentKi(-GetKiCost(ki));
            base.OnExecute(skillSlot);
        }
    }

    /// <summary>One process is host and player, so every "networked" call acts at once.</summary>
    public class NetworkHandler : MonoBehaviour
    {
        public void PlaySoundNetworked(GameObject emitter, uint soundId, uint volume = 100, bool isVoice = false) => RoR2.Audio.EntitySoundManager.EmitSoundServer(soundId, emitter);

        public void SpawnFXNetworked(GameObject prefab, Vector3 position, Quaternion rotation, float duration = 2f, float scale = -1f)
        {
            GameObject fx = MainPlugin.SpawnFX(prefab, position, rotation, duration);
            if (fx != null && scale > 0f)
                fx.transform.localScale = Vector3.one * scale;
        }

        public void ApplyBuffNetworked(GameObject target, BuffDef buffDef, float duration) => ApplyBuffNetworked(target, buffDef.buffIndex, duration);
        public void ApplyBuffNetworked(GameObject target, BuffIndex buffIndex, float duration) => target.GetComponent<CharacterBody>()?.AddTimedBuff(buffIndex, duration);

        public void ApplyDamageNetworked(DamageInfo damageInfo, GameObject victim) => victim.GetComponent<HealthComponent>()?.TakeDamage(damageInfo);

        /// <summary>The command the owner sends to the server, which moves the bodies on every peer.</summary>
        public void CmdSetGrabbedMotorPositions(GameObject[] bodies, Vector3 position) => SetGrabbedMotorPositions(bodies, position);

        public void SetGrabbedMotorPositions(GameObject[] bodies, Vector3 position)
        {
            foreach (GameObject body in bodies.Where(b => b != null))
            {
                CharacterMotor motor = body.GetComponent<CharacterMotor>();
                if (motor == null)
                {
                    body.transform.position = position;
                    continue;
                }
                motor.Motor.SetPosition(position);
                motor.velocity = Vector3.zero;
            }
        }
    }

    public enum ELifetimeType { Timed, StateBase }

    public struct BonusStat
    {
        public string focusType;
        public float add;
        public float mult;
    }

    public class BonusStatBundle
    {
        public readonly string name;
        public readonly Sprite icon;
        public readonly float duration;
        public readonly List<BonusStat> stats = new List<BonusStat>();
        internal ELifetimeType lifetime;
        internal EntityStates.EntityState ownerState;
        internal float endTime;

        public BonusStatBundle(string name, Sprite icon, float duration)
        {
            this.name = name;
            this.icon = icon;
            this.duration = duration;
        }

        public void AddBonusStat(ref BonusStat stat) => stats.Add(stat);
    }

    /// <summary>Adds its bundles' bonus stats to the body's stats, through the stat hook.</summary>
    public class BonusStatHandler : MonoBehaviour
    {
        private readonly List<BonusStatBundle> m_bundles = new List<BonusStatBundle>();
        private static bool s_hooked;

        private void Awake()
        {
            if (s_hooked)
                return;
            s_hooked = true;
            RecalculateStatsAPI.GetStatCoefficients += (body, args) => body.GetComponent<BonusStatHandler>()?.Apply(args);
        }

        public void AddBonusStatBundle(BonusStatBundle bundle, ELifetimeType lifetime)
        {
            bundle.lifetime = lifetime;
            bundle.endTime = Time.time + bundle.duration;
            if (lifetime == ELifetimeType.StateBase)
                bundle.ownerState = GetComponents<EntityStateMachine>().Select(m => m.state).OfType<CharacterModSkillState>().LastOrDefault();
            m_bundles.RemoveAll(b => b.name == bundle.name);
            m_bundles.Add(bundle);
            Changed($"bonus stats added {bundle.name}");
        }

        public void RemoveBonusStatBundle(ref string bundleName)
        {
            // A ref parameter can't be read inside a lambda, so the lambda reads a copy.
            string nameToRemove = bundleName;
            if (m_bundles.RemoveAll(b => b.name == nameToRemove) > 0)
                Changed($"bonus stats removed {nameToRemove}");
        }

        /// <summary>State-bound bundles end with the state that added them.</summary>
        internal void OnStateExit(EntityStates.EntityState state)
        {
            foreach (BonusStatBundle bundle in m_bundles.Where(b => b.lifetime == ELifetimeType.StateBase && b.ownerState == state).ToArray())
            {
                string bundleName = bundle.name;
                RemoveBonusStatBundle(ref bundleName);
            }
        }

        private void FixedUpdate()
        {
            foreach (BonusStatBundle bundle in m_bundles.Where(b => b.lifetime == ELifetimeType.Timed && b.endTime <= Time.time).ToArray())
            {
                string bundleName = bundle.name;
                RemoveBonusStatBundle(ref bundleName);
            }
        }

        private void Changed(string what)
        {
            CharacterBody body = GetComponent<CharacterBody>();
            body?.RecalculateStats();
            Debug.Log($"{what} on {name}: armor {body?.armor:0.##}, speed {body?.moveSpeed:0.##}");
        }

        private void Apply(RecalculateStatsAPI.StatHookEventArgs args)
        {
            foreach (BonusStat stat in m_bundles.SelectMany(b => b.stats))
            {
                switch (stat.focusType)
                {
                    case "moveSpeed":
                        args.baseMoveSpeedAdd += stat.add;
                        args.moveSpeedMultAdd += stat.mult;
                        break;
                    case "armor": args.armorAdd += stat.add; break;
                    case "damage":
                        args.damageAdd += stat.add;
                        args.damageMultAdd += stat.mult;
                        break;
                    case "attackSpeed": args.attackSpeedMultAdd += stat.mult; break;
                }
            }
        }
    }

    /// <summary>The ultimate slot, beside the game's four, and the body's gravity-off counter.</summary>
    public class CharacterModSkillsHandler : MonoBehaviour
    {
        public GenericSkill ultimate;
        public InputBankTest.ButtonState ultimateButton;
        internal int gravityDisableCounter;

        private void FixedUpdate()
        {
            if (ultimateButton.down)
                ultimate?.ExecuteIfReady();
        }

        internal void SetGravityDisabled(int change)
        {
            gravityDisableCounter = Math.Max(0, gravityDisableCounter + change);
            CharacterMotor motor = GetComponent<CharacterMotor>();
            if (motor != null && motor.useGravity != (gravityDisableCounter == 0))
                Debug.Log($"gravity {(gravityDisableCounter == 0 ? "on" : "off")} {name}");
            if (motor != null)
                motor.useGravity = gravityDisableCounter == 0;
        }
    }

    public abstract class DuoSkillHandler : CharacterModComponent
    {
        protected abstract uint GetRequestSoundID();

        /// <summary>The player asks for a duo skill: the request voice plays.</summary>
        public void RequestDuoSkill()
        {
            Debug.Log($"duo skill requested by {name}");
            MainPlugin.PlayVoiceSoundEvent(gameObject, GetRequestSoundID());
        }
    }

    /// <summary>Which ultimate each form unlocks, by the form's transformation-skill ID.</summary>
    public abstract class CharacterTransformationData : MonoBehaviour
    {
        public abstract string GetTransformationSkillName(string transformationSkillNameID);
    }

    public class ParticleEffectScaler : MonoBehaviour
    {
        public void SetScale(float scale) => transform.localScale = Vector3.one * scale;
    }

    /// <summary>When its projectile is destroyed: the sound, the explosion effect at its scale, and the camera shake.</summary>
    public class OnProjectileDestroyComponent : MonoBehaviour
    {
        public uint SoundIDToPlayOnDestroy;
        public GameObject ExplosionFX;
        public float explosionFxScale = 1f;
        public bool cameraShakeOnDestroy;
        public float shakeDuration;
        public float shakeAmplitude;
        public float shakeRadius;
        public float shakeFrequency;
        public bool shakeDecayAmplitude;

        private void OnDestroy()
        {
            if (SoundIDToPlayOnDestroy != 0)
                AkSoundEngine.PostEvent(SoundIDToPlayOnDestroy, gameObject);
            GameObject fx = MainPlugin.SpawnFX(ExplosionFX, transform.position, transform.rotation);
            if (fx != null)
                fx.transform.localScale = Vector3.one * explosionFxScale;
            if (cameraShakeOnDestroy)
                MainPlugin.CreateCameraShake(transform.position, shakeDuration, shakeRadius, shakeAmplitude, shakeFrequency, 0f, shakeDecayAmplitude);
        }
    }

    /// <summary>The screen's colour grade, driven by a source effect; the screen is a plain stand-in that prints its grade.</summary>
    public static class FullscreenColorGrade
    {
        private static GameObject s_source;
        private static string s_current;

        public static void Begin(GameObject source)
        {
            s_source = source;
            Debug.Log("colour grade begins");
        }

        public static void Apply(GameObject source, float hue, float saturation, float exposure, float vignette)
        {
            if (source == null || source != s_source)
                return;
            string grade = $"hue {hue:0} saturation {saturation:0} exposure {exposure:0} vignette {vignette:0.#}";
            if (grade == s_current)
                return;
            s_current = grade;
            Debug.Log("colour grade " + grade);
        }

        /// <summary>The grade ends once its source is gone.</summary>
        public static void Tick()
        {
            if (s_current != null && s_source == null)
                End();
        }

        public static void End()
        {
            if (s_current == null && s_source == null)
                return;
            s_source = null;
            s_current = null;
            Debug.Log("colour grade ends");
        }
    }
}
