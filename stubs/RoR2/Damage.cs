// Game stand-in (RoR2, RoR2.Networking): damage and its report, health, hurt boxes, force impulses, buffs and their catalog,
// friendly fire, layer indices, the game's global events and the damage message a client is told.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>
    /// Imitates the game's damage path. TakeDamage passes through the hook chain to the original,
    /// which scales the hit by crit and armor, lowers health, pushes the motor and may stun. It
    /// then tells the server receivers and notifies clients through the global event, and at zero
    /// health it runs the death event and destroys the object. Buffs get their index from their
    /// place in the catalog when first registered.
    /// </summary>
    [Flags]
    public enum DamageType : uint { Generic = 0, Stun1s = 1 << 5, BypassArmor = 1 << 1 }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public static DamageTypeCombo Generic => new DamageTypeCombo();
        public static implicit operator DamageTypeCombo(DamageType type) => new DamageTypeCombo { damageType = type };
        public static DamageTypeCombo operator |(DamageTypeCombo combo, DamageType type) => new DamageTypeCombo { damageType = combo.damageType | type };
        public override string ToString() => damageType.ToString();
    }

    public enum DamageColorIndex { Default }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject attacker;
        public GameObject inflictor;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public bool rejected;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public float damageDealt;
    }

    public interface IOnTakeDamageServerReceiver
    {
        void OnTakeDamageServer(DamageReport damageReport);
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageDealtMessage> onClientDamageNotified;
        public static event Action<DamageReport> onCharacterDeathGlobal;

        internal static void ClientDamageNotified(DamageDealtMessage message) => onClientDamageNotified?.Invoke(message);
        internal static void CharacterDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
    }

    public static class FriendlyFireManager
    {
        public enum FriendlyFireMode { Off, FriendlyFire }
        public static FriendlyFireMode friendlyFireMode = FriendlyFireMode.Off;
    }

    public struct PhysForceInfo
    {
        public Vector3 force;
        public bool ignoreGroundStick;
        public bool disableAirControlUntilCollision;
        public bool massIsOne;
        public static PhysForceInfo Create() => new PhysForceInfo();
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = -1f;
        private readonly List<IOnTakeDamageServerReceiver> m_receivers = new List<IOnTakeDamageServerReceiver>();

        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body != null ? body.maxHealth : 100f;
        public bool alive => health > 0f;

        /// <summary>A health left unset (below zero) starts full.</summary>
        private void Awake()
        {
            if (health < 0f)
                health = fullHealth;
        }

        public void AddOnTakeDamageServerReceiver(IOnTakeDamageServerReceiver receiver)
        {
            if (!m_receivers.Contains(receiver))
                m_receivers.Add(receiver);
        }

        public void RemoveOnTakeDamageServerReceiver(IOnTakeDamageServerReceiver receiver) => m_receivers.Remove(receiver);

        public void Heal(float amount)
        {
            if (alive)
                health = Mathf.Min(fullHealth, health + amount);
        }

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.InvokeTakeDamage(this, damageInfo, TakeDamageOriginal);

        /// <summary>Armor cuts the hit, a crit doubles it; then force, stun, the receivers, the client notice and death.</summary>
        private void TakeDamageOriginal(HealthComponent self, DamageInfo damageInfo)
        {
            if (!alive)
                return;
            string attackerName = damageInfo.attacker != null ? damageInfo.attacker.name : "world";
            if (damageInfo.rejected)
            {
                Debug.Log($"damage rejected {attackerName} -> {name}");
                return;
            }
            float armor = (damageInfo.damageType.damageType & DamageType.BypassArmor) != 0 ? 0f : body?.armor ?? 0f;
            float amount = damageInfo.damage * (damageInfo.crit ? 2f : 1f);
            amount *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            health = Mathf.Max(0f, health - amount);
            Debug.Log($"damage {attackerName} -> {name}: {amount:0.##} ({damageInfo.damageType}{(damageInfo.crit ? ", crit" : "")}), health {health:0.##}");
            if (damageInfo.force != Vector3.zero)
                GetComponent<CharacterMotor>()?.ApplyForceImpulse(new PhysForceInfo { force = damageInfo.force });
            if ((damageInfo.damageType.damageType & DamageType.Stun1s) != 0 && alive)
                GetComponent<SetStateOnHurt>()?.SetStun(1f);
            var report = new DamageReport { damageInfo = damageInfo, victim = this, damageDealt = amount };
            if (NetworkServer.active)
            {
                foreach (IOnTakeDamageServerReceiver receiver in m_receivers.ToArray())
                    receiver.OnTakeDamageServer(report);
            }
            GlobalEventManager.ClientDamageNotified(new DamageDealtMessage { victim = gameObject, attacker = damageInfo.attacker, damage = amount, position = damageInfo.position, crit = damageInfo.crit });
            if (!alive)
                Die(report);
        }

        /// <summary>The body dies: the death event runs, then the body goes.</summary>
        public void Die(DamageReport report = null)
        {
            // In the game a death is handed to the body's death behaviour and death state, which
            // play out before the object is removed; this stub skips that and destroys the object
            // almost at once.
            health = 0f;
            Debug.Log($"death {name}");
            GlobalEventManager.CharacterDeath(report ?? new DamageReport { damageInfo = new DamageInfo(), victim = this });
            // Gone at the end of the frame, as the engine destroys, so this frame's callers still reach its parts.
            Destroy(gameObject, 1E-5f);
        }

        public void TakeDamageForce(PhysForceInfo info)
        {
            CharacterMotor motor = GetComponent<CharacterMotor>();
            if (motor == null)
                return;
            motor.ApplyForceImpulse(info);
            Debug.Log($"force {name}: {info.force.magnitude:0.##} {info.force.normalized}");
        }
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public Collider collider => GetComponent<Collider>();
        public TeamIndex teamIndex => healthComponent != null && healthComponent.GetComponent<TeamComponent>() != null ? healthComponent.GetComponent<TeamComponent>().teamIndex : TeamIndex.None;
    }

    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public bool canStack;
        public bool isDebuff;
        public Sprite iconSprite;
        public Color buffColor = Color.white;
    }

    public static class BuffCatalog
    {
        private static readonly List<BuffDef> s_buffDefs = new List<BuffDef>();

        /// <summary>A buff's index is its place in the catalog, given once.</summary>
        internal static void Register(BuffDef buffDef)
        {
            if (s_buffDefs.Contains(buffDef))
                return;
            buffDef.buffIndex = (BuffIndex)s_buffDefs.Count;
            s_buffDefs.Add(buffDef);
            Debug.Log($"buff catalog: {buffDef.name} = {(int)buffDef.buffIndex}");
        }

        public static BuffDef GetBuffDef(BuffIndex index) => index >= 0 && (int)index < s_buffDefs.Count ? s_buffDefs[(int)index] : null;
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef ArmorBoost = Make("bdArmorBoost");

            private static BuffDef Make(string name)
            {
                var buffDef = ScriptableObject.CreateInstance<BuffDef>();
                buffDef.name = name;
                BuffCatalog.Register(buffDef);
                return buffDef;
            }
        }
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;

        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };
        public static readonly LayerIndex projectile = new LayerIndex { intVal = 14 };
    }
}

namespace RoR2.Networking
{
    /// <summary>What a client is told of a hit.</summary>
    public class DamageDealtMessage
    {
        public GameObject victim;
        public GameObject attacker;
        public float damage;
        public Vector3 position;
        public bool crit;
    }
}
