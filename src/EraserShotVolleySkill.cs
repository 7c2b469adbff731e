/*
 * Fires a volley of five projectiles across one animation, alternating right and left hands. On
 * enter, the authority builds a queue of firing times as fractions of the clip length. FixedUpdate
 * fires and removes the front entry once its time is passed, at most one per tick, and returns to
 * main when the clip ends. Each shot fires the catalogued projectile along the aim and spawns
 * muzzle FX at the matching hand. SetupProjectiles registers that projectile by name, and firing
 * looks it up by the same name.
 */
using EntityStates;
using NS_KingModUtilities;
using R2API;
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace NS_Broly
{
    /// <summary>
    /// One planned shot: the state age at which it fires, and which hand shows the muzzle effect.
    /// </summary>
    public struct ShootTimerData
    {
        public float ShootTime;
        public bool RightHand;

        public ShootTimerData(float shootTime, bool rightHand)
        {
            this.ShootTime = shootTime;
            this.RightHand = rightHand;
        }
    }

    public class EraserShotVolleySkill: CharacterModSkillState
    {
        public const float SkillCooldown = 5f;

        public static string SkillName = "Eraser Shot Volley";

        public const string KiblastProjectileName = "EraserShotVolleyProjectile";

        public const float kiblastCollisionRadius = 1f;

        public const float kiblastBaseDamageMult = 4f;

        public const float BaseKiCost = 15f;

        private const InterruptPriority VolleyInterruptPriority = (InterruptPriority)9;

        private string animationName_kiblast = "BRL_SPA_ERC_C";

        public float kiblastProjectileSpeed = 80f;

        public float kiblastCoeff = 1f;
        /// <summary>
        /// Stays at a large value until the authority reads the real clip length in OnEnter.
        /// </summary>
        private float m_currentAnimDuration = 999.9f;
        /// <summary>
        /// Kept in time order, so the loop only needs to check the front entry.
        /// </summary>
        private List<ShootTimerData> m_shootTimerDatas = new List<ShootTimerData>();

        private Transform m_handRightBone;
        private Transform m_handLeftBone;

        public static string GetSkillDescription() => string.Format(MainPlugin.CreateKiCostDescription(BaseKiCost.ToString()) + "\nFire a volley of energy blasts!\nDealing " + MainPlugin.CreateDamageDescription(GetDisplayBaseDamage()) + " for each one!\n");

        public static string GetDisplayBaseDamage() => 400.ToString();

        public override void OnEnter()
        {
            base.OnEnter();
            if (base.isAuthority)
            {
                m_skillAttackSpeedCap = 8f;
                m_allowHover = true;
                m_currentAnimDuration = GetAnimationTime(animationName_kiblast);
                MainPlugin.DebugLog(string.Format("Duration of {0} : {1}", SkillName, m_currentAnimDuration));
                m_shootTimerDatas.Clear();

                // For example, a 2 s clip fires at about 0.38, 0.64, 0.94, 1.24 and 1.51 s,
                // starting with the right hand. The fractions must stay ascending, because only
                // the front entry is checked.
                m_shootTimerDatas.Add(new ShootTimerData(m_currentAnimDuration * 0.19f, true));
                m_shootTimerDatas.Add(new ShootTimerData(m_currentAnimDuration * 0.32f, false));
                m_shootTimerDatas.Add(new ShootTimerData(m_currentAnimDuration * 0.468f, true));
                m_shootTimerDatas.Add(new ShootTimerData(m_currentAnimDuration * 0.619f, false));
                m_shootTimerDatas.Add(new ShootTimerData(m_currentAnimDuration * 0.755f, true));

                base.PlaySkillAnimation("Kiblast_Skill_0", 0, 1);
                base.StartAimMode(m_currentAnimDuration);

                // Hand bones are looked up once per use. Either can be null, and FireKiblast then
                // falls back to a point one unit above the character.
                m_handRightBone = base.characterDirection.modelAnimator.GetBoneTransform(HumanBodyBones.RightHand);
                m_handLeftBone = base.characterDirection.modelAnimator.GetBoneTransform(HumanBodyBones.LeftHand);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority)
            {
                // Passes true to the main movement handling, so the character keeps moving while
                // firing. OnExit undoes this with ResetMainStateMovement.
                base.ProcessMainStateMovement(true);
                if (m_shootTimerDatas.Count > 0)
                {
                    MainPlugin.DebugLog(string.Format("fixedAge = {0} : nextShootTime= {1}", this.fixedAge, m_shootTimerDatas[0].ShootTime));
                    // A shot fires only once the age is strictly past its time, and only one shot
                    // fires per tick even when several are due.
                    if (base.fixedAge > m_shootTimerDatas[0].ShootTime)
                    {
                        FireKiblast(m_shootTimerDatas[0].RightHand);
                        m_shootTimerDatas.RemoveAt(0);
                    }
                }

                if (base.fixedAge >= m_currentAnimDuration)
                {
                    this.outer.SetNextStateToMain();
                    return;
                }
            }
        }

        private void FireKiblast(bool isRight)
        {
            Vector3 origin = Vector3.zero;

            // The spawn point is one unit up and half a unit ahead of the character, and it is set
            // only when a ModelBase child exists.
            if (base.transform.Find("ModelBase") != null)
            {
                origin = (base.transform.position + new Vector3(0, 1f, 0) + (base.characterDirection.forward / 2f));
            }
            Quaternion rotation = Util.QuaternionSafeLookRotation(base.GetAimRayDirection());

            // The projectile is found by the name registered in SetupProjectiles. If the lookup
            // finds nothing, this shot fires no projectile and plays no sound, but the hand FX
            // below still plays.
            GameObject prefab = ProjectileCatalog.GetProjectilePrefab(ProjectileCatalog.FindProjectileIndex(EraserShotVolleySkill.KiblastProjectileName));
            if (prefab != null)
            {
                ProjectileManager.instance.FireProjectile(
                    prefab,
                    origin,
                    rotation,
                    this.gameObject,
                    (damageStat * kiblastBaseDamageMult),
                    1f,
                    Util.CheckRoll(this.critStat, base.characterBody.master),
                    DamageColorIndex.Default,
                    null,
                    kiblastProjectileSpeed);

                base.GetNetworkHandler().PlaySoundNetworked(base.characterBody.gameObject, BrolySounds.brl_kiblast_fire);
            }

            // The muzzle effect faces the flattened aim direction. A purely vertical aim flattens
            // to zero and falls back to world forward, because LookRotation needs a non-zero
            // vector.
            var flatAimDirection = base.GetAimRayDirection();
            flatAimDirection.y = 0f;

            var originHand = base.transform.position + Vector3.up;
            if (isRight && m_handRightBone != null)
                originHand = m_handRightBone.position;
            else if (!isRight && m_handLeftBone != null)
                originHand = m_handLeftBone.position;
            var rotationHand = Quaternion.LookRotation(flatAimDirection == Vector3.zero ? Vector3.forward : flatAimDirection, Vector3.up);
            base.GetNetworkHandler().SpawnFXNetworked(BrolyAssets.EraserShotVolleyFireFX, originHand, rotationHand, 1);
            // A second, local copy of the effect is parented to the character, so it follows the
            // body as it moves.
            var fireFX = MainPlugin.SpawnFX(BrolyAssets.EraserShotVolleyFireFX, originHand, rotationHand, 1f);
            if (fireFX != null)
            {
                fireFX.transform.SetParent(base.transform);
            }
        }

        public override void OnExit()
        {
            if (base.isAuthority)
            {
                base.ResetMainStateMovement();

                base.PlaySkillAnimation("UpperIdle", 0, 1);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return VolleyInterruptPriority;
        }

        /// <summary>
        /// Clones an existing projectile prefab under KiblastProjectileName and registers it with
        /// its impact and flight effects. This must run before FireKiblast can find the prefab.
        /// </summary>
        public static void SetupProjectiles()
        {
            GameObject prefabProjectile = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/projectiles/MageLightningBombProjectile"), KiblastProjectileName);
            MainPlugin.s_projectileRegistrationManager.InitProjectileImpactData(ref prefabProjectile);
            MainPlugin.s_projectileRegistrationManager.CreateNewProjectile(KiblastProjectileName, DamageType.Generic, prefabProjectile, BrolyAssets.EraserShotVolleyFX, BrolyAssets.EraserShotVolleyExplosionFX);
        }
    }
}
