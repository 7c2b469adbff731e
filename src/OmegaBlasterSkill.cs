/*
 * Implements Omega Blaster, a charged blast that grows as it flies. Every instance spawns a charge
 * effect on the left hand and runs a 2-second charge timer. When that timer elapses the effect is
 * removed and the authority fires the blast. The authority also runs a voice timer at 1.5 s and an
 * end timer that returns to the main state at 3 s, and it holds velocity at zero and faces the
 * horizontal aim direction each frame. SetupProjectiles builds the projectile prefab with its grow
 * component, and FireBlast looks it up by name.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using NS_KingModUtilities;
using UnityEngine;

namespace NS_Broly
{
    public class OmegaBlasterSkill : CharacterModSkillState
    {
        public const float SkillCooldown = 10f;
        public const string SkillName = "Omega Blaster";
        public const string ProjectileName = "OmegaBlasterProjectile";
        public const string AnimStateName = "Omega_Blaster_Skill_0";

        public const float ProjectileCollisionRadius = 1f;
        public const float ProjectileExplosionRadius = 3f;
        public const float ProjectileBaseDamageMult = 15f;
        public const float ProjectileSpeed = 20f;
        public const float SpawnForwardOffset = 1.5f;
        /// <summary>
        /// Static rather than const; OmegaBlasterProjectileGrow reads it when it sets up the
        /// proximity beam's damage coefficient.
        /// </summary>
        public static float ProjectileProximityDamageMult = 0.1f;

        public const float BaseKiCost = 400f;
        public const float ChargeDuration = 2.0f;
        public const float SkillDuration = 3.0f;

        public const float GrowDuration = 1.0f;
        public const float StartScale = 0.25f;
        public const float EndScale = 20f;
        public const float ProjectileProximityDamageFrequency = 0.25f;

        private Timer m_chargeTimer;
        private Timer m_laughTimer;
        private Timer m_skillEndTimer;
        private GameObject m_chargeFX;

        public static string GetSkillDescription()
        {
            return $"{MainPlugin.CreateKiCostDescription(BaseKiCost.ToString("n0"))}\nCharge and Unleash a devestating legendary blast that grows as it flies, dealing {MainPlugin.CreateDamageDescription(GetDisplayBaseDamage())}!\n";
        }

        public static string GetDisplayBaseDamage()
        {
            // A fixed display string, not computed from ProjectileBaseDamageMult.
            return 1500f.ToString();
        }

        public override void OnEnter()
        {
            base.OnEnter();

            SpawnChargeFX();

            // Runs on every instance so each one removes its own charge effect at 2 s; only the
            // authority goes on to fire.
            m_chargeTimer = new Timer(ChargeDuration, OnChargeTimerElapsed);
            m_chargeTimer.Restart();

            if (isAuthority)
            {
                StartAimMode(SkillDuration, true);
                PlaySkillAnimation(AnimStateName, 0.1f, 0);
                base.GetNetworkHandler().PlaySoundNetworked(base.characterBody.gameObject, BrolySounds.brl_omega_blaster_charge, 100);
                base.GetNetworkHandler().PlaySoundNetworked(base.characterBody.gameObject, BrolySounds.brl_omega_blaster_start_voices, 50, true);

                // The laugh timer's duration is SpawnForwardOffset, 1.5 s, so the laugh plays
                // halfway between the charge finishing and the state ending.
                m_laughTimer = new Timer(SpawnForwardOffset, OnLaughTimerElapsed);
                m_skillEndTimer = new Timer(SkillDuration, OnSkillEndTimerElapsed);

                m_laughTimer.Restart();
                m_skillEndTimer.Restart();
            }
        }

        public override void Update()
        {
            base.Update();

            // Timers are advanced with frame time in Update, not in FixedUpdate.
            if (m_chargeTimer != null) m_chargeTimer.Update(Time.deltaTime);

            // The laugh and end timers exist only on the authority, so other instances must return
            // before these calls.
            if (!isAuthority)
                return;

            m_laughTimer.Update(Time.deltaTime);
            m_skillEndTimer.Update(Time.deltaTime);

            characterMotor.velocity = Vector3.zero;
            characterDirection.moveVector = GetAimRayDirectionXZ();
        }

        void OnChargeTimerElapsed()
        {
            DestroyChargeFX();

            if (!isAuthority)
                return;

            FireBlast();
        }

        void SpawnChargeFX()
        {
            Transform leftHand = GetLeftHandBone();
            // Falls back to the character's position when there is no left hand bone; the effect
            // is parented only when the bone exists.
            Vector3 spawnPos = leftHand != null ? leftHand.position : transform.position;
            m_chargeFX = MainPlugin.SpawnFX(BrolyAssets.OmegaBlasterChargeFX, spawnPos, Quaternion.identity, ChargeDuration);

            if (m_chargeFX != null && leftHand != null)
            {
                m_chargeFX.transform.SetParent(leftHand, false);
                m_chargeFX.transform.localPosition = Vector3.zero;
                m_chargeFX.transform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Called both when the charge completes and in OnExit, so an interruption before 2 s still
        /// removes the effect; clearing the field keeps a second call harmless.
        /// </summary>
        void DestroyChargeFX()
        {
            if (m_chargeFX == null)
                return;

            Destroy(m_chargeFX);
            m_chargeFX = null;
        }

        void OnSkillEndTimerElapsed()
        {
            if (!isAuthority)
                return;

            outer.SetNextStateToMain();
        }

        void OnLaughTimerElapsed()
        {
            if (!isAuthority)
                return;

            base.GetNetworkHandler().PlaySoundNetworked(base.characterBody.gameObject, BrolySounds.brl_omega_blaster_laugh_voices, 50, true);
        }

        Vector3 GetFirePosition()
        {
            Vector3 handPos = GetLeftHandBonePosition();
            // A zero position is taken to mean the hand bone was not found.
            if (handPos != Vector3.zero)
                return handPos;

            return transform.position + new Vector3(0f, 1f, 0f) + characterDirection.forward / 2;
        }

        void FireBlast()
        {
            Vector3 aimDirection = GetAimRayDirection();
            Vector3 firePosition = GetFirePosition() + aimDirection * SpawnForwardOffset;
            GameObject availableProjectilePrefab = ProjectileCatalog.GetProjectilePrefab(ProjectileCatalog.FindProjectileIndex(ProjectileName));

            if (availableProjectilePrefab == null)
                return;

            // A single crit roll covers the whole blast, which deals 15 × damageStat and travels
            // at speed 20.
            bool is_crit = Util.CheckRoll(critStat, base.characterBody.master);
            Quaternion direction = Util.QuaternionSafeLookRotation(aimDirection);
            ProjectileManager.instance.FireProjectile(
                availableProjectilePrefab,
                firePosition,
                direction,
                base.gameObject,
                damageStat * ProjectileBaseDamageMult,
                1f,
                is_crit,
                DamageColorIndex.Default,
                null,
                ProjectileSpeed);

            base.GetNetworkHandler().PlaySoundNetworked(base.characterBody.gameObject, BrolySounds.brl_omega_blaster_fire, 100);
        }

        public override void OnExit()
        {
            // If the state is interrupted before the 2 s charge timer elapses, it exits without
            // firing, and this removes the leftover effect.
            DestroyChargeFX();

            if (isAuthority)
                PlaySkillAnimation("Idle", 0.1f, 0);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Pain;
        }

        /// <summary>
        /// Clones the mage lightning bomb projectile, adds a heavy, wide camera shake on destroy,
        /// and attaches the grow component. The component scales 0.25 to 20 over 1 s on a base
        /// blast radius of 3 and collision radius of 1, so the full-size blast reaches a 60-unit
        /// radius.
        /// </summary>
        public static void SetupProjectiles()
        {
            GameObject projectile = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/projectiles/MageLightningBombProjectile"), ProjectileName);

            OnProjectileDestroyComponent onDestroyFX = projectile.AddComponent<OnProjectileDestroyComponent>();
            onDestroyFX.SoundIDToPlayOnDestroy = BaseSounds.explosion_0;
            onDestroyFX.ExplosionFX = BrolyAssets.OmegaBlasterExplosionFX;
            onDestroyFX.cameraShakeOnDestroy = true;
            onDestroyFX.shakeDuration = SpawnForwardOffset;
            onDestroyFX.shakeRadius = 150f;
            onDestroyFX.shakeAmplitude = 2;
            onDestroyFX.shakeDecayAmplitude = true;
            onDestroyFX.shakeFrequency = 180;

            OmegaBlasterProjectileGrow grow = projectile.AddComponent<OmegaBlasterProjectileGrow>();
            grow.m_growDuration = GrowDuration;
            grow.m_startScale = StartScale;
            grow.m_endScale = EndScale;
            grow.m_baseBlastRadius = ProjectileExplosionRadius;
            grow.m_baseProjectileCollisionRadius = ProjectileCollisionRadius;

            MainPlugin.s_projectileRegistrationManager.InitProjectileImpactData(ref projectile, false, 1f, ProjectileExplosionRadius);
            MainPlugin.s_projectileRegistrationManager.CreateNewProjectile(
                ProjectileName,
                DamageType.Generic,
                projectile,
                BrolyAssets.OmegaBlasterProjectileFX,
                BaseAssets.BlankGO);
        }
    }
}
