/*
 * Implements a charged energy-blast skill with a single-shot and a two-shot variant.
 * EraserCannonSkill runs the charge phase through its beam-charge base class, then hands the
 * resulting charge multiplier to an EraserCannonFireSkill state. That state fires one projectile
 * from between the hands and chains to its follow-up state if one is set, otherwise back to the
 * main state. SetupProjectiles must register the projectile under ProjectileName before any shot,
 * because firing looks the prefab up by that name. DoubleEraserCannonSkill reuses the whole charge
 * phase and only replaces the hand-off, so two fire states run back to back.
 */
using BepInEx;
using BepInEx.Configuration;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using EntityStates;
using NS_KingModUtilities;

namespace NS_Broly
{
    /// <summary>
    /// Inherits every charge setting and the damage math from EraserCannonSkill, so each of its two
    /// blasts deals the same damage as a single Eraser Cannon.
    /// </summary>
    public class DoubleEraserCannonSkill : EraserCannonSkill
    {
        public new const string SkillName = "Double Eraser Cannon";

        /// <summary>
        /// The damage shown is the per-blast base value, 1600% for BaseDamageMult 16, and the Ki
        /// cost is the same 80 as the single cannon.
        /// </summary>
        public static new string GetSkillDescription()
        {
            return MainPlugin.CreateKiCostDescription(
                    BaseKiCost.ToString("n0"))
                + "\nCharge and fire two gigantic energy blasts, each dealing "
                + MainPlugin.CreateDamageDescription(GetDisplayBaseDamage())
                + " on explosion!";
        }

        /// <summary>
        /// Both fire states are built up front and linked, so the charge multiplier captured here
        /// applies to both shots even though the second state starts after this one has exited.
        /// </summary>
        protected override void GotoFireBeamState()
        {
            EraserCannonFireSkill fireSkill2 = new EraserCannonFireSkill();
            fireSkill2.SetChargeMult(GetChargeMult());
            fireSkill2.projectileChargeMult = GetChargeMult();
            // Only the second shot uses the alternate animation, so the two blasts play different
            // fire motions.
            fireSkill2.m_fireAnim = EraserCannonFireSkill.FireAnim2StateName;

            EraserCannonFireSkill fireSkill1 = new EraserCannonFireSkill();
            fireSkill1.SetChargeMult(GetChargeMult());
            fireSkill1.projectileChargeMult = GetChargeMult();
            // Linking the first state to the second makes the first state switch to it when its
            // FireDuration ends, instead of returning to the main state.
            fireSkill1.m_followUpState = fireSkill2;
            outer.SetNextState(fireSkill1);
        }
    }

    /// <summary>
    /// Fires one Eraser Cannon projectile at FireDelay (0.25 s) and leaves at FireDuration (0.75
    /// s), either to m_followUpState or to the main state.
    /// </summary>
    public class EraserCannonFireSkill : CharacterModSkillState
    {
        /// <summary>
        /// Null means this is the last shot in the chain. That controls both the exit transition
        /// and whether OnExit resets the upper-body animation.
        /// </summary>
        public EntityState m_followUpState;
        public const string FireAnimStateName = "Eraser_Cannon_Fire";
        public const string FireAnim2StateName = "Eraser_Cannon_Fire_2";

        public const float FireDuration = 0.75f;
        public const float FireDelay = 0.25f;

        /// <summary>
        /// Passed into EraserCannonSkill.GetTotalDamageMult when firing, so it must be set before
        /// the state is entered.
        /// </summary>
        public float projectileChargeMult = 1f;

        public string m_fireAnim = FireAnimStateName;


        private Transform m_handRightBone;
        private Transform m_handLeftBone;

        /// <summary>
        /// Keeps the projectile to one per state, even though FixedUpdate runs on every tick after
        /// FireDelay.
        /// </summary>
        private bool m_hasFired;

        public override void OnEnter()
        {
            base.OnEnter();

            // The hand bones are fetched on every peer, but only the authority reads them, when it
            // fires.
            if (characterDirection != null && characterDirection.modelAnimator != null)
            {
                m_handRightBone = characterDirection.modelAnimator.GetBoneTransform(HumanBodyBones.RightHand);
                m_handLeftBone = characterDirection.modelAnimator.GetBoneTransform(HumanBodyBones.LeftHand);
            }

            if (isAuthority)
            {
                m_allowHover = true;
                StartAimMode(FireDuration);

                if (m_characterModelSwap != null)
                    m_characterModelSwap.SetChestTargetLookAt(transform.position + GetAimRayDirection() * 10f);

                // The firing animation and sounds are started only by the authority. The sounds
                // are sent through the network handler.
                PlaySkillAnimation(m_fireAnim, 0f, 1);

                GetNetworkHandler().PlaySoundNetworked(characterBody.gameObject, BrolySounds.brl_eraser_cannon_fire, 100);
                GetNetworkHandler().PlaySoundNetworked(characterBody.gameObject, BrolySounds.brl_eraser_cannon_fire_voice, 70, true);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!isAuthority)
                return;

            if (m_characterModelSwap != null)
                m_characterModelSwap.SetChestTargetLookAt(transform.position + GetAimRayDirection() * 10f);

            ProcessMainStateMovement();
            characterDirection.moveVector = GetAimRayDirectionXZ();

            // With FireDelay 0.25 and FireDuration 0.75, the shot always goes out about half a
            // second before the state ends.
            if (!m_hasFired && fixedAge >= FireDelay)
            {
                FireEraserCannon();
                m_hasFired = true;
            }

            if (fixedAge >= FireDuration)
            {
                // Returning right after SetNextState skips SetNextStateToMain, so the queued
                // follow-up is not replaced.
                if (m_followUpState != null)
                {
                    outer.SetNextState(m_followUpState);
                    return;
                }
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Fires from the midpoint between both hands when both bones exist. Falls back to the
        /// right hand alone, then to a point 1 unit up and half a forward vector ahead of the body.
        /// </summary>
        private Vector3 GetFirePosition()
        {
            if (m_handRightBone != null && m_handLeftBone != null)
                return (m_handRightBone.position + m_handLeftBone.position) * 0.5f;

            if (m_handRightBone != null)
                return m_handRightBone.position;

            return transform.position + new Vector3(0f, 1f, 0f) + (characterDirection.forward / 2f);
        }

        private void FireEraserCannon()
        {
            Quaternion aimRotation = Util.QuaternionSafeLookRotation(GetAimRayDirection());

            // The prefab is looked up by the name SetupProjectiles registers; if it is missing, only
            // the camera shake plays.
            GameObject projectilePrefab = ProjectileCatalog.GetProjectilePrefab(ProjectileCatalog.FindProjectileIndex(EraserCannonSkill.ProjectileName));
            if (projectilePrefab != null)
            {
                // Damage is damageStat times GetTotalDamageMult. At charge mult 2 that is
                // damageStat × (16 + 10 × 1) = 26 × damageStat. Crit is rolled once per shot.
                ProjectileManager.instance.FireProjectile(
                    projectilePrefab,
                    GetFirePosition(),
                    aimRotation,
                    gameObject,
                    damageStat * EraserCannonSkill.GetTotalDamageMult(projectileChargeMult),
                    1f,
                    Util.CheckRoll(critStat, characterBody.master),
                    DamageColorIndex.Default,
                    null,
                    EraserCannonSkill.ProjectileSpeed);
            }

            // This shake plays whether or not a projectile was found.
            MainPlugin.CreateCameraShake(
                transform.position,
                FireDelay,
                50f,
                1f,
                180f,
                0f,
                true);
        }

        public override void OnExit()
        {
            if (isAuthority)
            {
                ResetMainStateMovement();
                if (m_characterModelSwap != null)
                    m_characterModelSwap.SetChestTargetLookAt(Vector3.zero);
                // In the double variant only the second state resets the upper body to idle, so
                // the first state's exit does not cut the second state's animation.
                if (m_followUpState == null)
                    PlaySkillAnimation("UpperIdle", 0f, 1);
            }

            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return (InterruptPriority)9;
        }
    }

    /// <summary>
    /// Charge phase for the cannon. The base class drives charging and Ki drain and calls
    /// GotoFireBeamState when firing is allowed.
    /// </summary>
    public class EraserCannonSkill : BaseBeamChargeSkillState
    {
        public const float SkillCooldown = 10f;
        public new const string SkillName = "Eraser Cannon";
        public const string ProjectileName = "EraserCannonProjectile";
        public const float BaseKiCost = 80f;
        public const float BaseDamageMult = 16f;
        public const float DamageChargeAddMult = 10f; // increases damage by this amount per charge mult above 1
        public const float BaseCollisionRadius = 1f;
        public const float BaseExplosionRadius = 12f;
        public const float ProjectileSpeed = 80f;
        public const string ChargeAnimStateName = "Eraser_Cannon_Charge";

        /// <summary>
        /// The fields set here configure the base class. The charge animation runs on layer 1, and
        /// the stat bundle adds 25 armor and halves movement speed while charging.
        /// </summary>
        protected override void InitSkillValues()
        {
            m_beamChargeValues.chargeAnimationStateName = ChargeAnimStateName;
            m_beamChargeValues.chargeAnimationStateLayer = 1;
            m_beamChargeValues.beamMinChargeTime = 1f;
            m_beamChargeValues.addBSB = true;
            m_beamChargeValues.bsb_baseArmorAdd = 25;
            m_beamChargeValues.bsb_multMovementSpeed = 0.5f;
            m_beamChargeValues.beamChargeSoundEventID = BaseSounds.kamehameha_charge;
            m_beamChargeValues.beamChargeVoiceSoundEventID = 0; // no voice when charging the eraser cannon
            m_beamChargeValues.chargeFX = BrolyAssets.EraserCannonChargeFX;
            m_beamChargeValues.chargeEffectLocation = EChargeEffectLocation.CenterNotAttached;
            m_beamChargeValues.baseKiDrainPerSecond = 15;
            m_beamChargeValues.addKiDrainPerSecond = 30;
            // Unlike GiganticMeteorChargeSkill, holding the charge does not raise the charge
            // multiplier here.
            m_beamChargeValues.increaseChargeMultFromCharging = false;
        }

        protected override bool ChildCanFireBeam() { return true; } // fires immediately upon charging

        /// <summary>
        /// The multiplier is copied into both the state's charge mult and projectileChargeMult, and
        /// the second is the one the damage formula reads.
        /// </summary>
        protected override void GotoFireBeamState()
        {
            EraserCannonFireSkill fireSkill = new EraserCannonFireSkill();
            fireSkill.SetChargeMult(GetChargeMult());
            fireSkill.projectileChargeMult = GetChargeMult();
            outer.SetNextState(fireSkill);
        }

        /// <summary>
        /// The idle animation plays after base.OnExit, on every exit of the charge state by the
        /// authority, including the exit into the fire state.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            if (isAuthority)
                PlaySkillAnimation("UpperIdle", 0f, 1);
        }

        /// <summary>
        /// The chest look-at target is refreshed before base.Update, so it tracks the current aim
        /// 10 units ahead every frame.
        /// </summary>
        public override void Update()
        {
            if (isAuthority && m_characterModelSwap != null)
                m_characterModelSwap.SetChestTargetLookAt(transform.position + GetAimRayDirection() * 10f);

            base.Update();
        }

        public static string GetSkillDescription()
        {
            return MainPlugin.CreateKiCostDescription(
                    BaseKiCost.ToString("n0"))
                + "\nCharge and fire a gigantic energy blast, dealing "
                + MainPlugin.CreateDamageDescription(GetDisplayBaseDamage())
                + " on explosion!";
        }

        public static string GetDisplayBaseDamage()
        {
            // Shows the multiplier as a percentage: 16 becomes "1600".
            return (100 * BaseDamageMult).ToString();
        }

        public static string GetDisplayDamagePerCharge()
        {
            return (100 * DamageChargeAddMult).ToString();
        }

        /// <summary>
        /// Clamps to at least 1, so charge multipliers below 1 never reduce damage below the base.
        /// </summary>
        public static new float GetChargeScale(float chargeMult)
        {
            return Mathf.Max(1f, chargeMult);
        }

        /// <summary>
        /// Example: chargeMult 0.5 gives scale 1 and a multiplier of 16. chargeMult 2.5 gives 16 +
        /// 10 × 1.5 = 31.
        /// </summary>
        public static float GetTotalDamageMult(float chargeMult)
        {
            float chargeScale = GetChargeScale(chargeMult);
            return BaseDamageMult + DamageChargeAddMult * (chargeScale - 1f); // BaseDamage at charge mult 1; increases by DamagePerCharge for each charge mult above 1
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return (InterruptPriority)9;
        }

        /// <summary>
        /// Clones the MageLightningBombProjectile prefab under ProjectileName, so the lookup in
        /// EraserCannonFireSkill can find it once it is registered.
        /// </summary>
        public static void SetupProjectiles()
        {
            GameObject projectilePrefab = PrefabAPI.InstantiateClone(
                LegacyResourcesAPI.Load<GameObject>("prefabs/projectiles/MageLightningBombProjectile"),
                ProjectileName);

            // The destroy component holds the impact feedback: a 1.1 s camera shake over a
            // 150-unit radius, an explosion sound and the explosion effect.
            OnProjectileDestroyComponent destroyComponent = projectilePrefab.AddComponent<OnProjectileDestroyComponent>();
            destroyComponent.cameraShakeOnDestroy = true;
            destroyComponent.shakeDuration = 1.1f;
            destroyComponent.shakeRadius = 150f;
            destroyComponent.shakeAmplitude = 2f;
            destroyComponent.shakeDecayAmplitude = true;
            destroyComponent.shakeFrequency = 180f;
            destroyComponent.SoundIDToPlayOnDestroy = BaseSounds.explosion_0;
            destroyComponent.ExplosionFX = BrolyAssets.EraserCannonExplosionFX;
            destroyComponent.explosionFxScale = 1f;

            // Uses collision radius 1 and explosion radius 12. The registration call after it ties
            // the name, Generic damage type, prefab and flight effect together.
            MainPlugin.s_projectileRegistrationManager.InitProjectileImpactData(ref projectilePrefab, false, BaseCollisionRadius, BaseExplosionRadius, true);
            MainPlugin.s_projectileRegistrationManager.CreateNewProjectile(ProjectileName, DamageType.Generic, projectilePrefab, BrolyAssets.EraserCannonProjectileFX, BaseAssets.BlankGO);
        }
    }
}
