/*
 * Implements Gigantic Cluster, a volley of ten exploding energy bullets fired from between the
 * hands. On entry the hand bones are cached, and the authority starts aim mode and the fire
 * animation. FixedUpdate fires the cluster once at 0.25 seconds and returns to the main state at
 * 0.75 seconds. SetupProjectiles registers the projectile prefab under ProjectileName, and
 * FireCluster looks it up by that name at fire time, so registration has to run first.
 */
using System;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using NS_KingModUtilities;

namespace NS_Broly
{
    public class GiganticClusterSkill : CharacterModSkillState
    {
        public const float SkillCooldown = 10.0f;
        public const string SkillName = "Gigantic Cluster";
        public const string ProjectileName = "GiganticClusterProjectile";
        public const string FireAnimStateName = "Eraser_Cannon_Fire";

        public const int ProjectileCount = 10;
        public const float FuseTime = 0.7f;
        public const float ProjectileCollisionRadius = 1f;
        public const float ProjectileExplosionRadius = 3f;
        public const float ProjectileBaseDamageMult = 3f;
        public const float ProjectileSpeed = 80f;
        public const float ProjectileMinSpeed = 60f;
        public const float ProjectileSpreadX = 10f;
        public const float ProjectileSpreadY = 25f;
        public const float SpawnForwardOffset = 1.5f;

        public const float BaseKiCost = 60f;
        public const float FireDuration = 0.75f;
        public const float FireDelay = 0.25f;

        private Transform m_handRightBone;
        private Transform m_handLeftBone;
        /// <summary>
        /// Guards FireCluster so it runs once per state, even though fixedAge stays past FireDelay
        /// on later ticks.
        /// </summary>
        private bool m_hasFired;

        public static string GetSkillDescription()
        {
            return $"{MainPlugin.CreateKiCostDescription(BaseKiCost.ToString("n0"))}\nFire a cluster of {ProjectileCount.ToString()} Energy Bullets that explode on impact, each dealing {MainPlugin.CreateDamageDescription(GetDisplayBaseDamage())}!\n";
        }

        public static string GetDisplayBaseDamage()
        {
            // A fixed display string, not computed from ProjectileBaseDamageMult.
            return 300f.ToString();
        }

        public override void OnEnter()
        {
            base.OnEnter();

            if (characterDirection != null && characterDirection.modelAnimator != null)
            {
                m_handRightBone = characterDirection.modelAnimator.GetBoneTransform(HumanBodyBones.RightHand);
                m_handLeftBone = characterDirection.modelAnimator.GetBoneTransform(HumanBodyBones.LeftHand);
            }

            if (isAuthority)
            {
                m_allowHover = true;
                StartAimMode(FireDuration, true);
                PlaySkillAnimation(FireAnimStateName, 0.1f, 1);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!isAuthority)
                return;

            // Movement and hover stay active while firing; the body is turned to face the
            // horizontal aim direction each tick.
            ProcessMainStateMovement(true);
            characterDirection.moveVector = GetAimRayDirectionXZ();

            if (!m_hasFired && fixedAge >= FireDelay)
            {
                FireCluster();
                m_hasFired = true;
            }

            if (fixedAge >= FireDuration)
                outer.SetNextStateToMain();
        }

        /// <summary>
        /// Uses the midpoint of both hands when both bones exist, then the right hand alone, then a
        /// point 1 unit up and half a forward vector ahead of the character.
        /// </summary>
        Vector3 GetFirePosition()
        {
            if (m_handRightBone != null && m_handLeftBone != null)
                return (m_handRightBone.position + m_handLeftBone.position) * 0.5f;
            if (m_handRightBone != null)
                return m_handRightBone.position;

            return transform.position + new Vector3(0f, 1f, 0f) + characterDirection.forward / 2;
        }

        void FireCluster()
        {
            Vector3 aimDirection = GetAimRayDirection();
            Vector3 firePosition = GetFirePosition() + aimDirection * SpawnForwardOffset;
            GameObject availableProjectilePrefab = ProjectileCatalog.GetProjectilePrefab(ProjectileCatalog.FindProjectileIndex(ProjectileName));

            // If the prefab is not found, the method returns before firing, playing the sound or
            // spawning effects.
            if (availableProjectilePrefab == null)
                return;

            for (int i = 0; i < ProjectileCount; i++)
            {
                // Crit is rolled separately for each bullet, so one volley can mix crits and
                // non-crits.
                bool is_crit = Util.CheckRoll(critStat, base.characterBody.master);
                Quaternion direction = Util.QuaternionSafeLookRotation(aimDirection);
                // Applied in the aim rotation's local frame, so each bullet gets up to ±10° of
                // pitch and ±25° of yaw, a spread wider sideways than vertically.
                direction *= Quaternion.Euler(
                    UnityEngine.Random.Range(-ProjectileSpreadX, ProjectileSpreadX),
                    UnityEngine.Random.Range(-ProjectileSpreadY, ProjectileSpreadY),
                    0f);

                // Staggers start points along each bullet's own direction, 0.05 per index: bullet
                // 0 starts at firePosition and bullet 9 starts 0.45 ahead.
                Vector3 projectileStartPos = firePosition + (direction * (Vector3.forward * (i * 0.05f)));
                // Speed is a random value between ProjectileSpeed and ProjectileMinSpeed, i.e.
                // between 80 and 60.
                float speed = Mathf.Lerp(ProjectileSpeed, ProjectileMinSpeed, UnityEngine.Random.value);
                ProjectileManager.instance.FireProjectile(
                    availableProjectilePrefab,
                    projectileStartPos,
                    direction,
                    base.gameObject,
                    damageStat * ProjectileBaseDamageMult,
                    1f,
                    is_crit,
                    DamageColorIndex.Default,
                    null,
                    speed);
            }

            base.GetNetworkHandler().PlaySoundNetworked(base.characterBody.gameObject, BrolySounds.brl_gigantic_cluster_fire, 100);

            // The muzzle effect is flattened to the horizontal plane; aiming straight up or down
            // leaves a zero vector, so world forward is used instead.
            Vector3 flatDir = aimDirection;
            flatDir.y = 0f;
            Quaternion rotation = Quaternion.LookRotation(flatDir == Vector3.zero ? Vector3.forward : flatDir, Vector3.up);
            base.GetNetworkHandler().SpawnFXNetworked(BrolyAssets.EraserShotVolleyFireFX, firePosition, rotation, 1.0f);

            // Besides the networked effect, a local copy is parented to the character so it moves
            // with them.
            GameObject fireFx = MainPlugin.SpawnFX(BrolyAssets.EraserShotVolleyFireFX, firePosition, rotation, 1.0f);
            if (fireFx != null)
                fireFx.transform.SetParent(transform);
        }

        public override void OnExit()
        {
            // Movement reset and the UpperIdle animation on layer 1 run only on the authority,
            // matching where movement and the fire animation were started.
            if (isAuthority)
            {
                ResetMainStateMovement();
                PlaySkillAnimation("UpperIdle", 0.1f, 1);
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Pain;
        }

        /// <summary>
        /// Clones the mage lightning bomb projectile, adds a destroy component with explosion
        /// sound, explosion effect and a short, weak camera shake, then sets impact data with a
        /// 3-unit explosion radius and registers the result with its ghost effect.
        /// </summary>
        public static void SetupProjectiles()
        {
            GameObject projectile = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/projectiles/MageLightningBombProjectile"), ProjectileName);

            OnProjectileDestroyComponent onDestroyFX = projectile.AddComponent<OnProjectileDestroyComponent>();
            onDestroyFX.SoundIDToPlayOnDestroy = BaseSounds.explosion_0;
            onDestroyFX.ExplosionFX = BrolyAssets.GiganticClusterExplosionFX;
            onDestroyFX.cameraShakeOnDestroy = true;
            onDestroyFX.shakeDuration = 0.1f;
            onDestroyFX.shakeAmplitude = 0.1f;

            MainPlugin.s_projectileRegistrationManager.InitProjectileImpactData(ref projectile, false, 1f, ProjectileExplosionRadius);
            MainPlugin.s_projectileRegistrationManager.CreateNewProjectile(
                ProjectileName,
                DamageType.Generic,
                projectile,
                BrolyAssets.GiganticClusterProjectileFX,
                BaseAssets.BlankGO);
        }
    }
}
