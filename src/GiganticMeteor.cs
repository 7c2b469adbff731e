/*
 * Implements a two-phase ultimate skill. GiganticMeteorSkill plays an opening animation, fires a
 * stunning projectile at a fixed fraction of the clip and, when the clip ends, switches to
 * GiganticMeteorChargeSkill. That state charges a beam through its base class and fires it when
 * the skill key is released. The description text combines both phases: it shows the beam's damage
 * values while the opening shot supplies the stun. SetupProjectiles must run first, so the opening
 * shot can find its prefab by name.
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
    /// Beam charge phase. Unlike the Eraser Cannon charge, it raises the charge multiplier while
    /// held and sends beam settings to the fire state the base class creates.
    /// </summary>
    public class GiganticMeteorChargeSkill : BaseBeamChargeSkillState
    {
        public const float BeamBaseDamageMult = 20f;
        public const float BeamDamageChargeAddMult = 10f;

        protected override void InitSkillValues()
        {
            m_beamChargeValues.chargeAnimationStateName = "Gigantic_Meteor_Skill_1";
            m_beamChargeValues.chargeAnimationStateLayer = 1;
            m_beamChargeValues.beamMinChargeTime = 0.9f;
            m_beamChargeValues.addBSB = true;
            m_beamChargeValues.bsb_baseArmorAdd = 25;
            m_beamChargeValues.bsb_multMovementSpeed = 0.5f;
            m_beamChargeValues.beamChargeSoundEventID = BaseSounds.kamehameha_charge;
            m_beamChargeValues.beamChargeVoiceSoundEventID = 0; // no voice when charging the meteor
            m_beamChargeValues.chargeFX = BrolyAssets.GiganticMeteorChargeFX;
            m_beamChargeValues.chargeEffectLocation = EChargeEffectLocation.CenterNotAttached;
            m_beamChargeValues.baseKiDrainPerSecond = 15;
            m_beamChargeValues.addKiDrainPerSecond = 30;
            // With this enabled, holding the key longer raises the charge multiplier that scales
            // range, radius and damage below.
            m_beamChargeValues.increaseChargeMultFromCharging = true;

            m_beamFireValuesToSend.beamDuration = 1.5f;

            m_beamFireValuesToSend.beamBaseRange = 60f;
            // Range grows by 30 per unit of charge on top of 60, and radius grows by 0.33 on 1.2.
            m_beamFireValuesToSend.beamRangePerCharge = 30f;
            m_beamFireValuesToSend.beamBaseRadius = 1.2f;
            m_beamFireValuesToSend.beamRadiusChargeAdd = 0.33f;
            m_beamFireValuesToSend.beamBaseDamageMult = BeamBaseDamageMult;
            m_beamFireValuesToSend.beamDamageChargeAddMult = BeamDamageChargeAddMult;
            m_beamFireValuesToSend.beamCoeff = 1f;
            m_beamFireValuesToSend.beamFX = BrolyAssets.GiganticMeteorBeamFX;
            m_beamFireValuesToSend.beamFireSoundID = BaseSounds.kamehameha_fire;
            m_beamFireValuesToSend.beamFireVoiceSoundID = BrolySounds.brl_eraser_cannon_fire_voice;
            m_beamFireValuesToSend.fireAnimationStateName = "Gigantic_Meteor_Skill_2";
            m_beamFireValuesToSend.fireAnimationStateLayer = 1;
            m_beamFireValuesToSend.rotateChestToFiringDirection = true;
        }

        /// <summary>
        /// Polls skill4, so the beam goes out once the fourth skill key is no longer held and the
        /// base class's other conditions allow firing.
        /// </summary>
        protected override bool ChildCanFireBeam()
        {
            return !inputBank.skill4.down; // fires when skill key is released
        }

        public static string GetDisplayBaseDamage()
        {
            return (100 * BeamBaseDamageMult).ToString();
        }

        public static string GetDisplayDamagePerCharge()
        {
            return (100 * BeamDamageChargeAddMult).ToString();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return (InterruptPriority)9;
        }
    }

    /// <summary>
    /// Opening phase. It always ends by entering GiganticMeteorChargeSkill once the clip length has
    /// passed.
    /// </summary>
    public class GiganticMeteorSkill : CharacterModSkillState
    {
        // main skill cooldown
        public const float SkillCooldown = 10f;

        // opening shot (Gigantic_Meteor_Skill_0)
        public const string AnimStateName = "Gigantic_Meteor_Skill_0";
        public const string AnimClipName = "BRL_ULT_GTM_0";
        /// <summary>
        /// A fraction of the clip length, not seconds. For a 2 s clip, the shot fires at 1.54 s.
        /// </summary>
        public const float FireTimeScaled = 0.77f;

        public new const string SkillName = "Gigantic Meteor";
        public const string ProjectileName = "GiganticMeteorProjectile";
        public const float ProjectileCollisionRadius = 1f;
        public const float ProjectileBaseDamageMult = 4f;
        public const float ProjectileSpeed = 40f;

        public const float BaseKiCost = 100f;

        public const string BonusStatBundleName = "GiganticMeteorStart";

        private Transform m_shootingBoneTransform;
        private bool m_hasFired;
        /// <summary>
        /// Read from the clip in OnEnter. It sets both the fire time and the hand-off time, and the
        /// aim mode duration.
        /// </summary>
        private float m_animDuration;

        /// <summary>
        /// The per-second damage and per-charge growth come from the charge skill's beam constants:
        /// 2000% and 1000%.
        /// </summary>
        public static new string GetSkillDescription()
        {
            return MainPlugin.CreateKiCostDescription(BaseKiCost.ToString("n0"))
                + "\nHurl a stunning green energy blast, following up with a powerful beam, dealing "
                + MainPlugin.CreateDamageDescription(GiganticMeteorChargeSkill.GetDisplayBaseDamage())
                + " per second!\nConsume additional Ki and increase size and damage by "
                + MainPlugin.CreateDamageDescription(GetDisplayDamagePerCharge())
                + " per second of charging!\n"
                + MainPlugin.ColorText("Ki consumption gradually increases the longer you charge!", "#03f4fc");
        }

        public static string GetDisplayDamagePerCharge()
        {
            return (100 * GiganticMeteorChargeSkill.BeamDamageChargeAddMult).ToString();
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // The animation plays on every peer. The aim mode and the movement penalty below are
            // applied by the authority only.
            m_animDuration = GetAnimationTime(AnimClipName);
            PlaySkillAnimation(AnimStateName, 0f, 1);

            if (characterDirection != null && characterDirection.modelAnimator != null)
                m_shootingBoneTransform = characterDirection.modelAnimator.GetBoneTransform(HumanBodyBones.RightHand);

            if (isAuthority)
            {
                m_allowHover = true;
                StartAimMode(m_animDuration);

                // The bundle carries the StateBase lifetime, and OnExit also removes it by name.
                BonusStatBundle bsb = new BonusStatBundle(BonusStatBundleName, null, 0f);

                BonusStat s0 = new BonusStat();
                s0.focusType = "moveSpeed";
                s0.add = 0f;
                // The stat is applied as a multiplier change of -0.5, which halves movement speed
                // for this phase.
                s0.mult = -0.5f; //add mult of -0.5f so gigantic meteor halves base move speed

                bsb.AddBonusStat(ref s0);
                GetBonusStatHandler().AddBonusStatBundle(bsb, ELifetimeType.StateBase);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!isAuthority)
                return;

            m_characterModelSwap.SetChestTargetLookAt(transform.position + GetAimRayDirection() * SkillCooldown);

            ProcessMainStateMovement();
            characterDirection.moveVector = GetAimRayDirectionXZ();

            // m_hasFired keeps the shot to one even though every later tick also passes the time
            // check.
            if (!m_hasFired && fixedAge >= m_animDuration * FireTimeScaled)
            {
                FireOpeningShot();
                m_hasFired = true;
            }

            // The charge state begins right after the opening animation, so the charge never needs
            // a separate key press.
            if (fixedAge >= m_animDuration)
                outer.SetNextState(new GiganticMeteorChargeSkill());
        }

        private void FireOpeningShot()
        {
            // Falls back to a point 1 unit up and half a forward vector ahead if the right-hand
            // bone was not found.
            Vector3 firePosition = transform.position + new Vector3(0f, 1f, 0f) + (characterDirection.forward / 2f);
            if (m_shootingBoneTransform != null)
                firePosition = m_shootingBoneTransform.position;

            Quaternion aimRotation = Util.QuaternionSafeLookRotation(GetAimRayDirection());

            // If the prefab is not registered, no projectile or fire sound plays, but the effect
            // below still spawns.
            GameObject projectilePrefab = ProjectileCatalog.GetProjectilePrefab(ProjectileCatalog.FindProjectileIndex(ProjectileName));
            if (projectilePrefab != null)
            {
                ProjectileManager.instance.FireProjectile(
                    projectilePrefab,
                    firePosition,
                    aimRotation,
                    gameObject,
                    damageStat * ProjectileBaseDamageMult,
                    1f,
                    Util.CheckRoll(critStat, characterBody.master),
                    DamageColorIndex.Default,
                    null,
                    ProjectileSpeed);
                GetNetworkHandler().PlaySoundNetworked(characterBody.gameObject, BrolySounds.brl_kiblast_fire, 100);
            }

            // The effect's rotation is flattened to the horizontal plane. If the aim is straight
            // up or down, the zero vector is replaced with Vector3.forward, so LookRotation always
            // gets a usable direction.
            Vector3 kiBlastDirection = GetAimRayDirection();
            kiBlastDirection.y = 0f;
            Quaternion kiBlastRotation = Quaternion.LookRotation(kiBlastDirection == Vector3.zero ? Vector3.forward : kiBlastDirection, Vector3.up);
            GetNetworkHandler().SpawnFXNetworked(BrolyAssets.GiganticMeteorProjectileFX, firePosition, kiBlastRotation);
        }

        public override void OnExit()
        {
            if (isAuthority)
            {
                ResetMainStateMovement();
                m_characterModelSwap.SetChestTargetLookAt(Vector3.zero);

                string bsbName = BonusStatBundleName;
                // The bundle is removed here as well as through its StateBase lifetime.
                GetBonusStatHandler().RemoveBonusStatBundle(ref bsbName); //removes bonus stat, just in case
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return (InterruptPriority)9;
        }

        /// <summary>
        /// Reuses the same MageLightningBombProjectile base as the Eraser Cannon, under its own
        /// name, and registers it with a Stun1s damage type.
        /// </summary>
        public static void SetupProjectiles()
        {
            GameObject projectilePrefab = PrefabAPI.InstantiateClone(
                LegacyResourcesAPI.Load<GameObject>("prefabs/projectiles/MageLightningBombProjectile"),
                ProjectileName);

            // Collision radius 1 and explosion radius 2. The boolean differs from the Eraser
            // Cannon's call.
            MainPlugin.s_projectileRegistrationManager.InitProjectileImpactData(ref projectilePrefab, true, ProjectileCollisionRadius, 2f);
            MainPlugin.s_projectileRegistrationManager.CreateNewProjectile(
                ProjectileName,
                DamageType.Stun1s,
                projectilePrefab,
                BrolyAssets.GiganticMeteorProjectileFX,
                BrolyAssets.GiganticMeteorProjectileExplosionFX);
        }
    }
}
