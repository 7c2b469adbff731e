/*
 * Implements a stationary skill that releases a growing explosion around the character and damages
 * whatever is inside it. OnEnter builds a set of Timer objects, and Update advances all of them
 * every frame. Their callbacks form a timeline: a scream at once, the explosion start at 0.5 s, a
 * camera shake at 0.55 s, radius growth for 2 s after the explosion starts, and the exit at 2.5 s.
 * Most callbacks act only on the authority. The explosion effect and its camera shake are created
 * on every peer, and OnExit destroys the effect.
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
    public class ExplosiveWaveSkill : CharacterModSkillState
    {
        public const float SkillCooldown = 10f;
        public const string AnimStateName = "Explosive_Wave_Skill";
        public static new string SkillName = "Explosive Wave";

        /// <summary>
        /// Passed as the coefficient to ColliderDamage on each hit.
        /// </summary>
        public float SkillCoeff = 1f;

        public const float SkillBaseDamageMult = 10f;
        public const float SkillStartTime = 0.55f; //time to wait for explosive wave to start
        public const float SkillExplosionStartTime = 0.5f; //time to wait after scream 0 to start the explosion sound
        public const float SkillExplosionDuration = 2f; //explosion duration

        public const int BaseKiCost = 200;
        private GameObject m_currentExplosionFX;

        /// <summary>
        /// Serves as the radius of the damage sphere. It starts at 1 and grows by
        /// ScaleGrowthPerSecond for each second the explosion timer reports an update.
        /// </summary>
        private float m_currentScale = 1f;
        private const float ScaleGrowthPerSecond = 12f; // units per second


        private const float HitTimerMax = 0.1f;
        private Timer m_hitTimer;

        private Timer m_skillStartTimer;
        private Timer m_screamTimer;
        private Timer m_explosionStartTimer;
        private Timer m_explosionTimer;
        private Timer m_skillEndTimer;

        /// <summary>
        /// Must be at least as long as the other timers, because OnSkillEnded is the state's only
        /// exit to main.
        /// </summary>
        private float GetTotalSkillDuration()
        {
            return 2.5f;
        }

        public static string GetSkillDescription()
        {
            return string.Format(
                (MainPlugin.CreateKiCostDescription(BaseKiCost.ToString()) + "\nUnleash an expanding explosion, Dealing " + MainPlugin.CreateDamageDescription(GetDisplayBaseDamage()) + ".")
                );
        }

        public static string GetDisplayBaseDamage()
        {
            return (100 * SkillBaseDamageMult).ToString();
        }

        public override void OnEnter()
        {
            base.OnEnter();

            if (isAuthority)
            {
                // broly is busy, so he cant be knocked back
                m_canBeStunned = false;

                // HitTimerMax is used here as the blend time for the animation, not only as the
                // hit interval.
                PlaySkillAnimation(AnimStateName, HitTimerMax);
                AddGravityDisableCounter();

                // Grants a short 0.5 s armor boost through the network handler at the start of the
                // skill.
                GetNetworkHandler().ApplyBuffNetworked(characterBody.gameObject, RoR2Content.Buffs.ArmorBoost.buffIndex, 0.5f);

                GetNetworkHandler().PlaySoundNetworked(gameObject, BaseSounds.prepare_move_1, 100);
            }

            m_skillStartTimer = new Timer(SkillStartTime, OnSkillStarted);
            // The duration evaluates to 0, so the scream fires as soon as the timers start
            // updating.
            m_screamTimer = new Timer(Mathf.Max(0f, -0.8f), OnScreamStarted);
            m_explosionStartTimer = new Timer(SkillExplosionStartTime, OnExplosionStarted);
            // This timer only reports per-frame updates and is not restarted here. It starts in
            // OnExplosionStarted, which is what limits growth to the explosion phase.
            m_explosionTimer = new Timer(SkillExplosionDuration, null, null, OnExplosionTimerUpdate);
            // Hits are applied each time this timer elapses, using the radius at that moment.
            m_hitTimer = new Timer(HitTimerMax, OnHitTimerElapsed, null, null, true);
            m_skillEndTimer = new Timer(GetTotalSkillDuration(), OnSkillEnded);

            m_skillStartTimer.Restart();
            m_screamTimer.Restart();
            m_explosionStartTimer.Restart();
            m_hitTimer.Restart();
            m_skillEndTimer.Restart();
        }

        private void OnHitTimerElapsed()
        {
            if (!isAuthority)
                return;

            // The overlap uses the entityPrecise layer, so it collects hurtbox colliders within
            // the current radius around the character.
            Collider[] enemies = CollectEnemies(m_currentScale, transform.position);

            if (enemies.Length > 0)
                ColliderDamage(enemies, 1f, SkillCoeff);
        }

        private void OnSkillStarted()
        {
            if (!isAuthority)
                return;

            MainPlugin.CreateCameraShake(
                transform.position,
                SkillExplosionStartTime,
                100f,
                0.15f,
                180f,
                0f,
                false);
        }

        private void OnScreamStarted()
        {
            if (!isAuthority)
                return;

            GetNetworkHandler().PlaySoundNetworked(gameObject, BrolySounds.brl_medium_yell_voices, 100, true);
            PlaySkillAnimation(AnimStateName, HitTimerMax); // force anim state to jump to start
        }

        /// <summary>
        /// The sound and the growth timer start only on the authority. The shake and the effect run
        /// on every peer that reaches this callback.
        /// </summary>
        private void OnExplosionStarted()
        {
            if (isAuthority)
            {
                GetNetworkHandler().PlaySoundNetworked(gameObject, BaseSounds.explosion_0_long, 100);
                m_explosionTimer.Restart();
            }

            MainPlugin.CreateCameraShake(
                transform.position,
                2f,
                400f,
                0.5f,
                180f,
                0f,
                false);

            // The effect is kept in a field so OnExit can destroy it if the state ends early.
            m_currentExplosionFX = MainPlugin.SpawnFX(BrolyAssets.ExplosiveWaveFX, transform.position + new Vector3(0f, 0.33f, 0f), Quaternion.identity, 3f);
        }

        private void OnExplosionTimerUpdate()
        {
            if (!isAuthority)
                return;

            // If growth runs for the full 2 s, the radius reaches about 1 + 12 × 2 = 25.
            m_currentScale += Time.deltaTime * ScaleGrowthPerSecond;
        }

        private void OnSkillEnded()
        {
            if (!isAuthority)
                return;

            outer.SetNextStateToMain();
        }

        /// <summary>
        /// Velocity and root motion are cleared every frame on every peer, which holds the
        /// character in place together with the gravity counter added in OnEnter.
        /// </summary>
        public override void Update()
        {
            base.Update();

            m_skillStartTimer.Update(Time.deltaTime);
            m_screamTimer.Update(Time.deltaTime);
            m_explosionStartTimer.Update(Time.deltaTime);
            m_explosionTimer.Update(Time.deltaTime);
            m_hitTimer.Update(Time.deltaTime);
            m_skillEndTimer.Update(Time.deltaTime);

            characterMotor.velocity = Vector3.zero;
            characterMotor.rootMotion = Vector3.zero;
        }

        public override void OnExit()
        {
            if (isAuthority)
            {
                PlaySkillAnimation("Idle", HitTimerMax);
                RemoveGravityDisableCounter();
            }

            // Runs on every peer, matching OnExplosionStarted, which spawns the effect on every
            // peer.
            Destroy(m_currentExplosionFX);
            m_currentExplosionFX = null;

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return (InterruptPriority)9;
        }

        private Collider[] CollectEnemies(float radius, Vector3 position)
        {
            return Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask);
        }
    }
}
