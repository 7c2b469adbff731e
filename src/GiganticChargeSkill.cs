/*
 * Runs a charged dash skill as an entity state with three phases: prep, dash and recovery. Each
 * phase is driven by a Timer that Update ticks every frame. During prep the character stays still
 * and turns to the aim, and after a short minimum Ki drains while the third skill button is held;
 * how far the prep timer got is stored as a charge ratio. The dash pushes the character along a
 * locked direction and damages enemies ahead; each hit freezes motion and animation for a hit stop
 * and lengthens the dash, up to a limit set by the charge ratio. Movement, damage and phase
 * changes run only on the authority.
 */
using EntityStates;
using KingEnums;
using NS_KingModUtilities;
using RoR2;
using System.Linq;
using UnityEngine;

namespace NS_Broly
{
    public class GiganticChargeSkill : CharacterModSkillState
    {
        public const float SkillCooldown = 6f;
        public const float BaseKiCost = 20f;
        public const string SkillName = "Gigantic Charge";
        public const string StartAnimStateName = "Gigantic_Charge_Start_Skill";
        public const string DashAnimStateName = "Gigantic_Charge_Skill";

        private const float PrepDuration = 1f;
        private const float PrepKiCostPerSecond = 25f;
        private const float DashDuration = 0.50f;
        private const float RecoveryDuration = 0.25f;
        /// <summary>
        /// DamageWindowStart and DamageWindowEnd bound the dash timer's GetRatioInverse value; only
        /// between 0.1 and 0.8 are hits tested, and outside it the dash just moves.
        /// </summary>
        private const float DamageWindowStart = 0.1f;
        private const float DamageWindowEnd = 0.8f;
        /// <summary>
        /// Limit on the total time hits can add to the dash, reached only at full charge; a charge
        /// ratio of 0 lets hits add nothing.
        /// </summary>
        private const float MaxAdditionalDashTime = 1.5f;
        private const float MinAdditionalDashTime = 0f;
        private const float HitStopDuration = 0.25f;
        /// <summary>
        /// Compared with the state's fixedAge rather than the prep timer, so for the first 0.25 s
        /// no Ki is drained and releasing the button has no effect.
        /// </summary>
        private const float MinPrepTime = 0.25f;
        private const float ForwardSpeed = 50f;
        private const float DamageCoefficient = 5f;
        private const float ProcCoefficient = 1f;
        private const float HitRadius = 4f;
        private const float HitForwardOffset = 2.50f;

        /// <summary>
        /// Last GetRatioInverse of the prep timer read on the authority after MinPrepTime; it stays
        /// 0 until then.
        /// </summary>
        private float m_chargeRatio;
        private ChargePhase m_phase;
        private Timer m_prepTimer;
        private Timer m_dashTimer;
        private Timer m_recoveryTimer;
        private Timer m_hitStopTimer;
        private GameObject m_startFX;
        private GameObject m_dashFX;
        /// <summary>
        /// Read from the aim ray during prep and once more when the dash starts, then held, so dash
        /// and recovery follow one straight line.
        /// </summary>
        private Vector3 m_moveDirection = Vector3.forward;
        /// <summary>
        /// Running total of seconds hits have added to the dash, checked against the charge-scaled
        /// limit.
        /// </summary>
        private float m_additionalDashDuration;
        private bool m_animationPaused;
        private float m_animatorSpeed = 1f;

        public static string GetSkillDescription()
        {
            // The 500 shown is typed in, not derived from DamageCoefficient (5, shown as a
            // percentage), so changing one needs the other changed too.
            return MainPlugin.CreateKiCostDescription(BaseKiCost.ToString("n0")) + "\n" +
                "Charge and perform a powerful dash, damaging enemies in front for " + MainPlugin.CreateDamageDescription((500f).ToString("n0")) + " per hit.\nconsume additional " + MainPlugin.ColorText(PrepKiCostPerSecond.ToString("n0") + " Ki", "#03bcff") + " per second to gain extra hits!";
        }

        public override void OnEnter()
        {
            base.OnEnter();
            m_phase = ChargePhase.Prep;
            PlaySkillAnimation(StartAnimStateName, DamageWindowStart, 0, true);
            SpawnStartFX();

            // All four timers are built on every client, but only the prep timer starts here; each
            // later one is restarted by the callback that ends the phase before it.
            m_prepTimer = new Timer(PrepDuration, EnterDash, null, UpdatePrep);
            m_prepTimer.Restart();

            m_dashTimer = new Timer(DashDuration, OnDashEnd, null, UpdateDash);
            m_recoveryTimer = new Timer(RecoveryDuration, OnRecoveryEnd, null, OnRecoveryUpdate);
            m_hitStopTimer = new Timer(HitStopDuration, ResumeAnimation, null, UpdateHitStop);

            // Non-authority clients get only the start animation and start effect.
            if (!isAuthority)
            {
                return;
            }

            GetNetworkHandler().PlaySoundNetworked(characterBody.gameObject, BrolySounds.brl_gigantic_charge_start);
            m_moveDirection = GetAimRay().direction;
            FaceMoveDirection();
            StopMovement();
            MainPlugin.CreateCameraShake(transform.position, 1f, 70f, 0.25f, 180f, 0f);
        }

        public override void Update()
        {
            base.Update();
            // The dash timer keeps ticking through a hit stop, which is why ExtendDashForHitStop
            // gives time back.
            m_prepTimer.Update(Time.deltaTime);
            m_dashTimer.Update(Time.deltaTime);
            m_hitStopTimer.Update(Time.deltaTime);
            m_recoveryTimer.Update(Time.deltaTime);
        }

        private void UpdatePrep()
        {
            if (!isAuthority)
            {
                return;
            }

            // Re-reading the aim each tick lets the player steer the dash direction until prep
            // ends.
            m_moveDirection = GetAimRay().direction;
            FaceMoveDirection();
            StopMovement();

            if (fixedAge < MinPrepTime)
            {
                return;
            }

            // Drain is per frame; at 60 frames per second each tick removes about 0.42 Ki (25 ×
            // 1/60).
            GetKiHandler().AddCurrentKi(-PrepKiCostPerSecond * Time.deltaTime);
            m_chargeRatio = m_prepTimer.GetRatioInverse();
            // Releasing the button or emptying Ki ends prep at once through Elapse, so a short
            // hold leaves a low charge ratio.
            if (!inputBank.skill3.down || GetKiHandler().IsKiEmpty())
            {
                m_prepTimer.Elapse();
            }
        }

        private void UpdateDash()
        {
            if (!isAuthority)
            {
                return;
            }

            // While a hit stop runs, the dash neither moves nor tests damage.
            if (m_hitStopTimer.IsRunning())
            {
                return;
            }

            FaceMoveDirection();
            PerformMovement(ForwardSpeed);

            float t = m_dashTimer.GetRatioInverse();
            // Damage is tested on every frame inside the window, not once per dash.
            if (t < DamageWindowStart || t > DamageWindowEnd)
            {
                return;
            }

            if (DamageEnemiesInFront())
            {
                MainPlugin.CreateCameraShake(transform.position, 0.2f, 60f, 0.25f, 180f, 0f);
                GetNetworkHandler().PlaySoundNetworked(characterBody.gameObject, BaseSounds.hits_medium);
                // Motion stops and the dash is lengthened before hit stop begins, so the 0.25 s
                // spent frozen is given back up to the limit.
                StopMovement();
                ExtendDashForHitStop();
                m_hitStopTimer.Restart();
            }
        }

        private void UpdateHitStop()
        {
            if (!isAuthority)
            {
                return;
            }

            PauseAnimation();
            StopMovement();
        }

        private void PauseAnimation()
        {
            // UpdateHitStop calls this every frame; the guard keeps the saved speed from being
            // overwritten with 0.
            if (m_animationPaused)
            {
                return;
            }

            m_animatorSpeed = characterDirection.modelAnimator.speed;
            characterDirection.modelAnimator.speed = 0f;
            m_animationPaused = true;
        }

        private void ResumeAnimation()
        {
            // Restores only after a pause, so the call in OnExit leaves the animator alone when no
            // hit stop happened.
            if (!m_animationPaused)
            {
                return;
            }

            characterDirection.modelAnimator.speed = m_animatorSpeed;
            m_animationPaused = false;
        }

        private void ExtendDashForHitStop()
        {
            if (!isAuthority)
            {
                return;
            }

            // With charge ratio 0.5 the limit is 0.75 s: the first three hits add 0.25 s each and
            // the fourth adds nothing. At full charge six hits reach 1.5 s.
            float wanted = Mathf.Max(Mathf.Lerp(MinAdditionalDashTime, MaxAdditionalDashTime, m_chargeRatio) - m_additionalDashDuration, 0f);
            float extra = Mathf.Min(HitStopDuration, wanted);
            if (extra <= 0f)
            {
                return;
            }

            m_additionalDashDuration += extra;
            m_dashTimer.AddCurrentTime(extra);
        }

        public override void OnExit()
        {
            // Effects are cleared on every client; on the authority, resuming keeps an exit during
            // hit stop from leaving the model frozen.
            StopStartFX();
            DestroyDashFX();

            if (isAuthority)
            {
                ResumeAnimation();
                StopMovement();
                PlaySkillAnimation("Idle", DamageWindowStart, 0, true);
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Other states need at least PrioritySkill to interrupt this one.
            return InterruptPriority.PrioritySkill;
        }

        private void EnterDash()
        {
            // Stopped before the authority check because the prep timer also runs on non-authority
            // clients, so the start effect ends everywhere.
            StopStartFX();

            if (!isAuthority)
            {
                return;
            }

            m_phase = ChargePhase.Dash;
            GetNetworkHandler().PlaySoundNetworked(characterBody.gameObject, BrolySounds.brl_gigantic_charge_dash);
            GetNetworkHandler().PlaySoundNetworked(characterBody.gameObject, BrolySounds.brl_medium_yell_voices, 70, true);
            m_moveDirection = GetAimRay().direction;
            FaceMoveDirection();
            PlaySkillAnimation(DashAnimStateName, DamageWindowStart, 0, true);
            m_dashTimer.Restart();
            SpawnDashFX();
        }

        private void SpawnStartFX()
        {
            m_startFX = MainPlugin.SpawnFX(BrolyAssets.GiganticCharge_Start_FX, transform.position, transform.rotation, 2f);
        }

        private void StopStartFX()
        {
            if (m_startFX != null)
            {
                MainPlugin.StopFX(m_startFX);
            }
            // The reference is cleared either way, so the second call from OnExit does nothing.
            m_startFX = null;
        }

        private void SpawnDashFX()
        {
            // Parented to the character so the effect travels with the dash; only the authority
            // spawns it.
            m_dashFX = MainPlugin.SpawnFX(BrolyAssets.GiganticCharge_Dash_FX, transform.position, Quaternion.LookRotation(characterDirection.forward), -1f);
            m_dashFX.transform.SetParent(transform);
            m_dashFX.transform.rotation = Quaternion.LookRotation(characterDirection.forward);
        }

        private void DestroyDashFX()
        {
            if (m_dashFX == null)
            {
                return;
            }

            // OnDashEnd only stops this effect and keeps the reference, so the object is destroyed
            // here on exit.
            Destroy(m_dashFX);
            m_dashFX = null;
        }

        private void OnDashEnd()
        {
            if (!isAuthority)
            {
                return;
            }
            m_phase = ChargePhase.Recovery;
            m_recoveryTimer.Restart();
            MainPlugin.StopFX(m_dashFX);
        }

        private void PerformMovement(float speed)
        {
            // Ungrounding lets the aimed velocity, vertical part included, apply without the motor
            // holding the character to the ground; zeroing root motion keeps the animation from
            // adding movement.
            characterMotor.Motor.ForceUnground();
            characterMotor.rootMotion = Vector3.zero;
            characterMotor.moveDirection = m_moveDirection;
            characterMotor.velocity = m_moveDirection * speed;
        }

        private void StopMovement()
        {
            characterMotor.rootMotion = Vector3.zero;
            characterMotor.moveDirection = Vector3.zero;
            characterMotor.velocity = Vector3.zero;
        }

        private bool DamageEnemiesInFront()
        {
            // The sphere centre sits 1.2 up and 2.5 ahead along the dash; with radius 4 it reaches
            // about 6.5 units ahead and 1.5 behind.
            Vector3 hitCenter = transform.position + Vector3.up * 1.2f + m_moveDirection * HitForwardOffset;
            Collider[] colliders = Physics.OverlapSphere(hitCenter, HitRadius, LayerIndex.entityPrecise.mask);
            bool IsInFront( Collider collider )
            {
                // Offsets are flattened, so a collider within 90 degrees of the dash counts as in
                // front; one within 0.01 units horizontally is kept rather than normalizing a
                // near-zero vector.
                Vector3 vector = collider.transform.position - transform.position;
                vector.y = 0f;
                return vector.sqrMagnitude <= 0.0001f || Vector3.Dot(vector.normalized, m_moveDirection) >= 0f;
            }
            Collider[] collidersInFront = colliders.Where( IsInFront ).ToArray();
            // The result decides whether UpdateDash starts a hit stop.
            return ColliderDamage(collidersInFront, DamageCoefficient);
        }

        private void FaceMoveDirection()
        {
            characterDirection.forward = m_moveDirection;
            characterDirection.moveVector = m_moveDirection;
        }

        private void OnRecoveryUpdate()
        {
            // Speed scales with the recovery timer's GetRatio; a ratio of 0.5 gives 25 units per
            // second.
            PerformMovement(ForwardSpeed * m_recoveryTimer.GetRatio());
        }

        private void OnRecoveryEnd()
        {
            // Ending recovery hands the state machine back to the main state.
            outer.SetNextStateToMain();
        }

        /// <summary>
        /// Set as each timer's callback hands over to the next phase.
        /// </summary>
        private enum ChargePhase
        {
            Prep,
            Dash,
            Recovery
        }
    }
}
