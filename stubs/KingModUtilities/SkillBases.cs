// Helper framework stand-in (NS_KingModUtilities): the melee combo, ki charge and beam charge skill bases, the values
// they are set up with, and the beam firing state. Written from the mod's calls and comments.
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;

namespace NS_KingModUtilities
{
    public class MeleeAttackData
    {
        public readonly string animStateName;
        public readonly string animName;
        public readonly int voiceIndex;
        public readonly uint swingSoundID;
        /// <summary>0 the right hand, 1 the left, 2 both: where the hit sphere sits.</summary>
        public readonly int swingHand;
        /// <summary>When the hit lands, as a fraction of the clip.</summary>
        public readonly float hitTimeScaled;
        public readonly float crossfadeDuration;
        public readonly bool stepForward;

        public MeleeAttackData(string animStateName, string animName, int voiceIndex, uint swingSoundID, int swingHand, float hitTimeScaled, float crossfadeDuration, bool stepForward = true)
        {
            this.animStateName = animStateName;
            this.animName = animName;
            this.voiceIndex = voiceIndex;
            this.swingSoundID = swingSoundID;
            this.swingHand = swingHand;
            this.hitTimeScaled = hitTimeScaled;
            this.crossfadeDuration = crossfadeDuration;
            this.stepForward = stepForward;
        }
    }

    /// <summary>Each execution plays the next entry of m_meleeAttacks; after the last one, or after a pause, the combo starts over.</summary>
    public abstract class MeleeStrikeSkill : CharacterModSkillState
    {
        public const float DamageMult = 2f;
        public const float ComboResetTime = 1f;
        public const float HitRadius = 2.5f;
        private static readonly Dictionary<GameObject, (int next, float time)> s_combo = new Dictionary<GameObject, (int, float)>();

        protected MeleeAttackData[] m_meleeAttacks;
        private MeleeAttackData m_attack;
        private int m_index;
        private float m_duration;
        private bool m_hasHit;

        public static string GetBaseSkillDescription() =>
            "Strike in a combo of punches and kicks, each dealing " + MainPlugin.CreateDamageDescription((100f * DamageMult).ToString("n0")) + "!";

        protected abstract string ConstructMeleeAttackAnimName(int num);
        protected abstract uint GetSwingVoiceSoundID(int voiceIdx);
        protected abstract void InitMeleeAttackData();
        protected abstract void LockHipPosition();

        protected string ConstructMeleeAttackAnimStateName(int index) => "Melee_Attack_" + index;

        public override void OnEnter()
        {
            base.OnEnter();
            InitMeleeAttackData();
            m_index = s_combo.TryGetValue(gameObject, out var combo) && Time.time - combo.time <= ComboResetTime ? combo.next % m_meleeAttacks.Length : 0;
            m_attack = m_meleeAttacks[m_index];
            m_duration = GetAnimationTime(m_attack.animName);
            PlaySkillAnimation(m_attack.animStateName, m_attack.crossfadeDuration);
            Debug.Log($"melee {gameObject.name} swing {m_index}: {m_attack.animStateName}, clip {m_attack.animName} {m_duration:0.##}s, hit at {m_duration * m_attack.hitTimeScaled:0.##}s");
            StartAimMode(m_duration);
            GetNetworkHandler().PlaySoundNetworked(gameObject, m_attack.swingSoundID);
            GetNetworkHandler().PlaySoundNetworked(gameObject, GetSwingVoiceSoundID(m_attack.voiceIndex), 100, true);
            LockHipPosition();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!m_hasHit && m_attack.stepForward)
                characterMotor.velocity = characterDirection.forward * 5f;
            if (!m_hasHit && fixedAge >= m_duration * m_attack.hitTimeScaled)
            {
                m_hasHit = true;
                Vector3 side = Vector3.Cross(Vector3.up, characterDirection.forward) * (m_attack.swingHand == 0 ? 0.5f : m_attack.swingHand == 1 ? -0.5f : 0f);
                Vector3 center = transform.position + Vector3.up + characterDirection.forward * 2f + side;
                ColliderDamage(Physics.OverlapSphere(center, HitRadius, LayerIndex.entityPrecise.mask), DamageMult);
            }
            if (fixedAge >= m_duration)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            s_combo[gameObject] = (m_index + 1, Time.time);
            m_characterModelSwap?.SetLockHipPosition(false, Vector3.zero);
            base.OnExit();
        }

        /// <summary>A swing plays its whole clip before a skill can cut it, so a held key keeps the clip timing.</summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    /// <summary>While its key is held, ki rises toward the cap, with the charge effect and voice; the end effect plays on release.</summary>
    public abstract class KichargeSkill : CharacterModSkillState
    {
        public const float KiPercentPerSecond = 20f;
        protected uint m_chargeVoiceSoundID;
        private GameObject m_chargeFX;

        public static string ConstructSkillDescription(float kiPercentPerSecond) =>
            "Charge your Ki, restoring " + MainPlugin.ColorText(kiPercentPerSecond.ToString("n0") + "% of max Ki", "#03bcff") + " per second while held.\nKi can be charged past its max.";

        protected abstract GameObject GetKiChargeFXPrefab();
        protected abstract GameObject GetKiChargeEndFXPrefab();
        protected abstract Color GetKiChargeColour();

        public override void OnEnter()
        {
            base.OnEnter();
            PlaySkillAnimation("Ki_Charge", 0.1f);
            m_chargeFX = MainPlugin.SpawnFX(GetKiChargeFXPrefab(), transform.position, Quaternion.identity, -1f);
            m_chargeFX?.transform.SetParent(transform);
            GetNetworkHandler().PlaySoundNetworked(gameObject, m_chargeVoiceSoundID, 100, true);
            Debug.Log($"ki bar {gameObject.name}: charging {MainPlugin.ColorToHex(GetKiChargeColour())}");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterMotor.velocity = Vector3.zero;
            if (!IsSkillKeyDown())
            {
                outer.SetNextStateToMain();
                return;
            }
            OnUpdateKiCharge(1f);
        }

        protected virtual void OnUpdateKiCharge(float effeciencyMult)
        {
            KiHandler ki = GetKiHandler();
            ki.AddCurrentKi(ki.GetMaxKi() * KiPercentPerSecond / 100f * Time.fixedDeltaTime * effeciencyMult);
        }

        public override void OnExit()
        {
            MainPlugin.StopFX(m_chargeFX);
            MainPlugin.SpawnFX(GetKiChargeEndFXPrefab(), transform.position, Quaternion.identity);
            PlaySkillAnimation("Idle", 0.1f);
            base.OnExit();
        }
    }

    public struct BeamChargeValues
    {
        public string chargeAnimationStateName;
        public int chargeAnimationStateLayer;
        public float beamMinChargeTime;
        public bool addBSB;
        public float bsb_baseArmorAdd;
        public float bsb_multMovementSpeed;
        public uint beamChargeSoundEventID;
        public uint beamChargeVoiceSoundEventID;
        public GameObject chargeFX;
        public EChargeEffectLocation chargeEffectLocation;
        public float baseKiDrainPerSecond;
        public float addKiDrainPerSecond;
        public bool increaseChargeMultFromCharging;
    }

    public struct BeamFireValues
    {
        public float beamDuration;
        public float beamBaseRange, beamRangePerCharge;
        public float beamBaseRadius, beamRadiusChargeAdd;
        public float beamBaseDamageMult, beamDamageChargeAddMult, beamCoeff;
        public GameObject beamFX;
        public uint beamFireSoundID;
        public uint beamFireVoiceSoundID;
        public string fireAnimationStateName;
        public int fireAnimationStateLayer;
        public bool rotateChestToFiringDirection;
    }

    /// <summary>Charges while ki drains; once the minimum charge time has passed and the skill agrees, or ki is empty, the beam fires.</summary>
    public abstract class BaseBeamChargeSkillState : CharacterModSkillState
    {
        public const string BonusStatBundleName = "BeamCharge";
        protected BeamChargeValues m_beamChargeValues;
        protected BeamFireValues m_beamFireValuesToSend;
        private GameObject m_chargeFX;
        private bool m_firing;

        protected abstract void InitSkillValues();
        protected abstract bool ChildCanFireBeam();

        public override void OnEnter()
        {
            base.OnEnter();
            InitSkillValues();
            m_allowHover = true;
            PlaySkillAnimation(m_beamChargeValues.chargeAnimationStateName, 0.1f, m_beamChargeValues.chargeAnimationStateLayer);
            GetNetworkHandler().PlaySoundNetworked(gameObject, m_beamChargeValues.beamChargeSoundEventID, 100);
            if (m_beamChargeValues.beamChargeVoiceSoundEventID != 0)
                GetNetworkHandler().PlaySoundNetworked(gameObject, m_beamChargeValues.beamChargeVoiceSoundEventID, 100, true);
            Vector3 at = transform.position + Vector3.up + characterDirection.forward;
            m_chargeFX = MainPlugin.SpawnFX(m_beamChargeValues.chargeFX, at, Quaternion.identity, -1f);
            if (m_chargeFX != null && m_beamChargeValues.chargeEffectLocation == EChargeEffectLocation.CenterAttached)
                m_chargeFX.transform.SetParent(transform);
            if (m_beamChargeValues.addBSB)
            {
                var bundle = new BonusStatBundle(BonusStatBundleName, null, 0f);
                var armor = new BonusStat { focusType = "armor", add = m_beamChargeValues.bsb_baseArmorAdd };
                var speed = new BonusStat { focusType = "moveSpeed", mult = m_beamChargeValues.bsb_multMovementSpeed - 1f };
                bundle.AddBonusStat(ref armor);
                bundle.AddBonusStat(ref speed);
                GetBonusStatHandler().AddBonusStatBundle(bundle, ELifetimeType.StateBase);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            ProcessMainStateMovement(true);
            if (m_firing)
                return;
            KiHandler ki = GetKiHandler();
            // Charging is paid with ki, so an empty bar stops the growth and fires the beam.
            if (!ki.IsKiEmpty())
            {
                ki.AddCurrentKi(-(m_beamChargeValues.baseKiDrainPerSecond + m_beamChargeValues.addKiDrainPerSecond * fixedAge) * Time.fixedDeltaTime);
                SetChargeMult(m_beamChargeValues.increaseChargeMultFromCharging ? 1f + fixedAge : 1f);
            }
            if (fixedAge >= m_beamChargeValues.beamMinChargeTime && (ChildCanFireBeam() || ki.IsKiEmpty()))
            {
                m_firing = true;
                GotoFireBeamState();
            }
        }

        /// <summary>Enters the beam built from m_beamFireValuesToSend at the current charge.</summary>
        protected virtual void GotoFireBeamState()
        {
            var beam = new BeamFireSkillState { m_values = m_beamFireValuesToSend };
            beam.SetChargeMult(GetChargeMult());
            outer.SetNextState(beam);
        }

        public override void OnExit()
        {
            MainPlugin.StopFX(m_chargeFX);
            ResetMainStateMovement();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    /// <summary>For its duration, enemies in the beam along the aim take damage; range, radius and damage grow with the charge.</summary>
    public class BeamFireSkillState : CharacterModSkillState
    {
        public const float TickInterval = 0.1f;
        public BeamFireValues m_values;
        private GameObject m_beamFX;
        private float m_tickTimer;

        private float ChargeAbove1 => Mathf.Max(0f, GetChargeMult() - 1f);
        public float Range => m_values.beamBaseRange + m_values.beamRangePerCharge * ChargeAbove1;
        public float Radius => m_values.beamBaseRadius + m_values.beamRadiusChargeAdd * ChargeAbove1;
        public float DamageMultPerSecond => (m_values.beamBaseDamageMult + m_values.beamDamageChargeAddMult * ChargeAbove1) * m_values.beamCoeff;

        public override void OnEnter()
        {
            base.OnEnter();
            m_allowHover = true;
            PlaySkillAnimation(m_values.fireAnimationStateName, 0.1f, m_values.fireAnimationStateLayer);
            GetNetworkHandler().PlaySoundNetworked(gameObject, m_values.beamFireSoundID, 100);
            GetNetworkHandler().PlaySoundNetworked(gameObject, m_values.beamFireVoiceSoundID, 100, true);
            m_beamFX = MainPlugin.SpawnFX(m_values.beamFX, transform.position + Vector3.up, Util.QuaternionSafeLookRotation(GetAimRayDirection()), -1f);
            Debug.Log($"beam {gameObject.name}: range {Range:0.##}, radius {Radius:0.##}, {DamageMultPerSecond:0.##}x damage a second for {m_values.beamDuration:0.##}s");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            ProcessMainStateMovement(true);
            if (m_values.rotateChestToFiringDirection)
                m_characterModelSwap?.SetChestTargetLookAt(transform.position + GetAimRayDirection() * 10f);
            m_tickTimer -= Time.fixedDeltaTime;
            if (m_tickTimer <= 0f)
            {
                m_tickTimer += TickInterval;
                Vector3 origin = transform.position + Vector3.up, direction = GetAimRayDirection();
                Collider[] inBeam = Physics.OverlapSphere(origin + direction * (Range * 0.5f), Range * 0.5f + Radius, LayerIndex.entityPrecise.mask)
                    .Where(c => DistanceToBeam(c.ClosestPoint(origin + direction * Vector3.Dot(c.transform.position - origin, direction)), origin, direction) <= Radius).ToArray();
                ColliderDamage(inBeam, DamageMultPerSecond * TickInterval);
            }
            if (fixedAge >= m_values.beamDuration)
                outer.SetNextStateToMain();
        }

        private float DistanceToBeam(Vector3 point, Vector3 origin, Vector3 direction)
        {
            float along = Mathf.Clamp(Vector3.Dot(point - origin, direction), 0f, Range);
            return (point - (origin + direction * along)).magnitude;
        }

        public override void OnExit()
        {
            MainPlugin.StopFX(m_beamFX);
            m_characterModelSwap?.SetChestTargetLookAt(Vector3.zero);
            ResetMainStateMovement();
            PlaySkillAnimation("UpperIdle", 0.1f, 1);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
