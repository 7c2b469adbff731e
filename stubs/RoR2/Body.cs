// Game stand-in (RoR2, KinematicCharacterController): bodies and masters with their stats, buffs and timed buffs, teams,
// motors and the kinematic motor, directions, inputs, model locators, the stun on hurt and placeholder worm bodies.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Imitates the game's characters. A master spawns a body from its prefab and fills its health.
    /// The body's stats come from base and level values, plus the stat-hook additions and the armor
    /// buff, and every first stack gained or final stack lost runs through the buff hooks and
    /// recalculates them. Each fixed tick the body expires its timed buffs and regenerates. The
    /// motor steers, applies gravity and snaps onto world colliders just under the feet. The
    /// direction turns toward the aim while the aim timer runs, and otherwise toward the move
    /// vector.
    /// </summary>
    public enum TeamIndex { None = -1, Neutral, Player, Monster }
    public enum BodyIndex { None = -1 }
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.Neutral;
    }

    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken;
        public Texture portraitIcon;
        public BodyIndex bodyIndex = BodyIndex.None;
        public bool isChampion;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f;
        public float baseRegen = 1f, levelRegen = 0.2f;
        public float baseArmor, baseDamage = 12f, levelDamage = 2.4f;
        public float baseMoveSpeed = 7f, baseJumpPower = 15f, baseCrit = 1f, baseAttackSpeed = 1f;
        public int baseJumpCount = 1;
        public float level = 1f;

        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float armor { get; private set; }
        public float damage { get; private set; }
        public float crit { get; private set; }
        public float moveSpeed { get; private set; }
        public float attackSpeed { get; private set; }
        public float aimTimer;

        private readonly Dictionary<BuffIndex, int> m_buffs = new Dictionary<BuffIndex, int>();
        private readonly List<(BuffIndex buff, float end)> m_timedBuffs = new List<(BuffIndex, float)>();

        public CharacterMaster master { get; internal set; }
        public bool isBoss => master != null && master.isBoss;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public HurtBoxGroup hurtBoxGroup => GetComponentInChildren<HurtBoxGroup>();
        public float radius => GetComponent<CapsuleCollider>()?.radius ?? 1f;
        public Vector3 footPosition => transform.position;
        public Vector3 corePosition => transform.position + Vector3.up * ((GetComponent<CapsuleCollider>()?.height ?? 2f) * 0.5f);

        private void Awake() => RecalculateStats();

        private void Start() => Debug.Log($"body spawned {name} ({teamComponent?.teamIndex}) at {transform.position}");

        /// <summary>Level stats, then the stat hooks (R2API's), then buffs.</summary>
        public void RecalculateStats()
        {
            var args = new R2API.RecalculateStatsAPI.StatHookEventArgs();
            R2API.RecalculateStatsAPI.Raise(this, args);
            float levelBonus = level - 1f;
            maxHealth = (baseMaxHealth + levelMaxHealth * levelBonus + args.healthAdd) * (1f + args.healthMultAdd);
            regen = baseRegen + levelRegen * levelBonus + args.regenAdd;
            armor = baseArmor + args.armorAdd + (HasBuff(RoR2Content.Buffs.ArmorBoost) ? 100f : 0f);
            damage = (baseDamage + levelDamage * levelBonus + args.damageAdd) * (1f + args.damageMultAdd);
            crit = baseCrit + args.critAdd;
            attackSpeed = baseAttackSpeed * (1f + args.attackSpeedMultAdd);
            moveSpeed = (baseMoveSpeed + args.baseMoveSpeedAdd) * Mathf.Max(0f, 1f + args.moveSpeedMultAdd);
        }

        public int GetBuffCount(BuffIndex buffIndex) => m_buffs.TryGetValue(buffIndex, out int count) ? count : 0;
        public bool HasBuff(BuffIndex buffIndex) => GetBuffCount(buffIndex) > 0;
        public bool HasBuff(BuffDef buffDef) => buffDef != null && HasBuff(buffDef.buffIndex);
        public void AddBuff(BuffDef buffDef) => AddBuff(buffDef.buffIndex);
        public void RemoveBuff(BuffDef buffDef) => RemoveBuff(buffDef.buffIndex);

        public void AddBuff(BuffIndex buffIndex)
        {
            BuffDef buffDef = BuffCatalog.GetBuffDef(buffIndex);
            int count = GetBuffCount(buffIndex);
            if (count > 0 && !buffDef.canStack)
                return;
            m_buffs[buffIndex] = count + 1;
            if (count == 0)
                On.RoR2.CharacterBody.InvokeOnBuffFirstStackGained(this, buffDef, OnBuffFirstStackGained);
        }

        public void RemoveBuff(BuffIndex buffIndex)
        {
            int count = GetBuffCount(buffIndex);
            if (count == 0)
                return;
            m_buffs[buffIndex] = count - 1;
            if (count == 1)
                On.RoR2.CharacterBody.InvokeOnBuffFinalStackLost(this, BuffCatalog.GetBuffDef(buffIndex), OnBuffFinalStackLost);
        }

        /// <summary>A timed buff expires after its duration; giving it again restarts the time.</summary>
        public void AddTimedBuff(BuffIndex buffIndex, float duration)
        {
            // Unlike the game, where a non-stacking buff keeps the longer of its old and new time
            // and a stacking buff gains a further stack with its own timer, this stub keeps one
            // timer per buff, restarts it even when the new time is shorter, and never adds a
            // second stack.
            m_timedBuffs.RemoveAll(t => t.buff == buffIndex);
            m_timedBuffs.Add((buffIndex, Time.time + duration));
            if (!HasBuff(buffIndex))
                AddBuff(buffIndex);
        }

        private void OnBuffFirstStackGained(CharacterBody self, BuffDef buffDef)
        {
            Debug.Log($"buff gained {name}: {buffDef.name}");
            RecalculateStats();
        }

        private void OnBuffFinalStackLost(CharacterBody self, BuffDef buffDef)
        {
            Debug.Log($"buff lost {name}: {buffDef.name}");
            RecalculateStats();
        }

        public IEnumerable<string> BuffNames => m_buffs.Where(b => b.Value > 0).Select(b => BuffCatalog.GetBuffDef(b.Key).name + (b.Value > 1 ? "x" + b.Value : ""));

        /// <summary>Expired timed buffs lose all their stacks (a hair early, so one that ends on this tick is not kept a tick
        /// longer by the clock's rounding); then the body regenerates.</summary>
        private void FixedUpdate()
        {
            aimTimer = Mathf.Max(0f, aimTimer - Time.fixedDeltaTime);
            foreach (var expired in m_timedBuffs.Where(t => t.end <= Time.time + 1E-4f).ToArray())
            {
                m_timedBuffs.Remove(expired);
                while (HasBuff(expired.buff))
                    RemoveBuff(expired.buff);
            }
            HealthComponent health = healthComponent;
            if (health != null && health.alive)
                health.Heal(regen * Time.fixedDeltaTime);
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public bool isBoss;
        public bool isPlayer;
        private CharacterBody m_body;

        public CharacterBody GetBody() => m_body;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            GameObject bodyObject = Instantiate(bodyPrefab, position, rotation);
            m_body = bodyObject.GetComponent<CharacterBody>();
            m_body.master = this;
            bodyObject.GetComponent<TeamComponent>().teamIndex = teamIndex;
            m_body.RecalculateStats();
            m_body.healthComponent.health = m_body.maxHealth;
            return m_body;
        }
    }

    public class CharacterMotor : MonoBehaviour
    {
        public const float gravity = -30f;
        public const float acceleration = 80f;
        public float airControl = 0.25f;
        public float mass = 100f;
        public Vector3 velocity;
        public Vector3 rootMotion;
        public Vector3 moveDirection;
        public bool useGravity = true;
        public bool isGrounded { get; private set; }
        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();
        public float capsuleHeight => GetComponent<CapsuleCollider>()?.height ?? 2f;

        public void ApplyForceImpulse(in PhysForceInfo info)
        {
            velocity += info.force / (info.massIsOne ? 1f : mass);
            if (info.ignoreGroundStick)
                Motor.ForceUnground();
        }

        /// <summary>Steers toward the move direction (less in the air), falls under gravity, moves, and lands on the world below.</summary>
        private void FixedUpdate()
        {
            float deltaTime = Time.fixedDeltaTime;
            CharacterBody body = GetComponent<CharacterBody>();
            Vector3 target = moveDirection * (body != null ? body.moveSpeed : 0f);
            Vector3 flat = Vector3.MoveTowards(new Vector3(velocity.x, 0f, velocity.z), new Vector3(target.x, 0f, target.z), acceleration * (isGrounded ? 1f : airControl) * deltaTime);
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            bool forcedUnground = Motor.ungroundTimer > 0f;
            if (useGravity && (!isGrounded || forcedUnground))
                velocity.y += gravity * deltaTime;
            Vector3 position = transform.position + velocity * deltaTime + rootMotion;
            rootMotion = Vector3.zero;
            float? ground = GroundHeight(position);
            isGrounded = false;
            if (ground.HasValue && position.y <= ground.Value + 0.01f && velocity.y <= 0f && !forcedUnground)
            {
                position.y = ground.Value;
                velocity.y = 0f;
                isGrounded = true;
            }
            else if (ground.HasValue && position.y < ground.Value)
            {
                position.y = ground.Value;
                velocity.y = Mathf.Max(0f, velocity.y);
            }
            transform.position = position;
        }

        /// <summary>Top of the world under the position, within a step of its feet.</summary>
        private float? GroundHeight(Vector3 position)
        {
            float? best = null;
            foreach (Collider worldCollider in Physics.OverlapSphere(position + Vector3.up * 50f, 100f, LayerIndex.world.mask))
            {
                Vector3 top = worldCollider.ClosestPoint(new Vector3(position.x, position.y + 0.5f, position.z));
                if (Mathf.Abs(top.x - position.x) > 0.01f || Mathf.Abs(top.z - position.z) > 0.01f)
                    continue;
                if (top.y <= position.y + 0.5f && (!best.HasValue || top.y > best.Value))
                    best = top.y;
            }
            return best;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public Animator modelAnimator;
        public Vector3 moveVector;
        public bool hasEffectiveAuthority { get; private set; }
        private Vector3 m_forward = Vector3.forward;

        /// <summary>Kept level; a straight up, straight down or zero direction leaves the facing as it was.</summary>
        public Vector3 forward
        {
            get => m_forward;
            set
            {
                value.y = 0f;
                if (value == Vector3.zero)
                    return;
                m_forward = value.normalized;
                (targetTransform ?? transform).rotation = Quaternion.LookRotation(m_forward);
            }
        }

        private void Start() => On.RoR2.CharacterDirection.InvokeStart(this, OriginalStart);

        private void OriginalStart(CharacterDirection self)
        {
            Debug.Log($"CharacterDirection start {name}");
            ModelLocator locator = GetComponent<ModelLocator>();
            if (locator != null && locator.modelTransform != null)
                modelAnimator = locator.modelTransform.GetComponent<Animator>();
            UpdateAuthority();
        }

        private void UpdateAuthority()
        {
            hasEffectiveAuthority = true;
            Debug.Log($"CharacterDirection authority {name}: animator {(modelAnimator != null ? modelAnimator.name : "none")}");
        }

        private void FixedUpdate()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            InputBankTest input = GetComponent<InputBankTest>();
            if (body != null && input != null && body.aimTimer > 0f)
                forward = input.aimDirection;
            else if (moveVector != Vector3.zero)
                forward = moveVector;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool justPressed;

            /// <summary>A press counts as just pressed only on the tick the button goes down.</summary>
            public void PushState(bool newState)
            {
                justPressed = newState && !down;
                down = newState;
            }
        }

        public ButtonState skill1, skill2, skill3, skill4;
        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;
        public Vector3 aimOrigin => transform.position + Vector3.up;

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelBaseTransform;
        public Transform modelTransform;
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public bool canBeStunned = true;

        public void SetStun(float duration)
        {
            if (!canBeStunned)
                return;
            EntityStateMachine bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (bodyMachine != null && bodyMachine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Pain))
            {
                EntityStateMachine.FindByCustomName(gameObject, "Weapon")?.SetInterruptState(new Idle(), InterruptPriority.Pain);
                Debug.Log($"stun {name} for {duration:0.##}s");
            }
        }
    }

    /// <summary>
    /// These are empty in this stub; in the game these classes position and drive the segments of
    /// worm bodies.
    /// </summary>
    public class WormBodyPositions : MonoBehaviour { }
    public class WormBodyPositions2 : MonoBehaviour { }
    public class WormBodyPositionsDriver : MonoBehaviour { }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public float ungroundTimer;

        public void SetPosition(Vector3 position) => transform.position = position;

        /// <summary>Keeps the motor off the ground for a moment, so it can leave it.</summary>
        public void ForceUnground() => ungroundTimer = 0.1f;

        /// <summary>Collision with other characters; the world is always solid.</summary>
        public void SetCapsuleCollisionsActivation(bool active)
        {
            CapsuleCollider capsule = GetComponent<CapsuleCollider>();
            if (capsule != null)
                capsule.enabled = active;
        }

        private void FixedUpdate() => ungroundTimer = Mathf.Max(0f, ungroundTimer - Time.fixedDeltaTime);
    }
}
