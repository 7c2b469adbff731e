/*
 * Implements a grab-and-throw skill. GiganticStrike_GrabStart reuses the BloodySmash lunge and
 * grab, changing only the start animation and the follow-up state. GiganticStrike_Throw carries
 * the grabbed bodies in the right hand until a release point in the throw clip. It then attaches a
 * GiganticStrikeThrownEnemy component to each body and launches it along the aim. The grabbed-body
 * list lives in BrolyGrabUtil, keyed by the character's master, and it is cleared when the throw
 * state exits.
 */
using R2API;
using RoR2;
using RoR2.Projectile;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using EntityStates;
using NS_KingModUtilities;

namespace NS_Broly
{
    /// <summary>
    /// Only the start animation and the follow-up state differ from BloodySmash_GrabStart. Lunge,
    /// grab and Ki cost come from the base.
    /// </summary>
    public class GiganticStrike_GrabStart : BloodySmash_GrabStart
    {
        public new const string SkillName = "Gigantic Strike";
        public const string StartAnimStateName = "Gigantic_Strike_Skill_Start";

        public static string GetSkillDescription()
        {
            return MainPlugin.CreateKiCostDescription(BaseKiCost.ToString("n0"))
                + "\nLunge forward and grab enemies, then throw them."
                + "\nThrown enemies damage others as they pass through for "
                + MainPlugin.CreateDamageDescription(GiganticStrike_Throw.GetDisplayPassDamage()) + "."
                + "\nDeal an additional "
                + MainPlugin.CreateDamageDescription(GiganticStrike_Throw.GetDisplayLandingDamage())
                + " on landing to nearby enemies.";
        }

        protected override string GetGrabStartAnimStateName()
        {
            return StartAnimStateName;
        }

        /// <summary>
        /// Returns a new throw state on each call, so no throw state is reused between grabs.
        /// </summary>
        protected override EntityStates.EntityState CreateFollowUpState()
        {
            return new GiganticStrike_Throw();
        }
    }

    public class GiganticStrike_Throw : CharacterModSkillState
    {
        public const string ThrowAnimStateName = "Gigantic_Strike_Skill_Throw";
        public const string ThrowClipName = "BRL_Throw";
        /// <summary>
        /// A fraction of the clip length. For a 1 s clip, bodies are released at 0.45 s.
        /// </summary>
        public const float ThrowReleaseTimeScaled = 0.45f;
        public const float PassDamageMult = 4f;
        public const float LandingDamageMult = 8f;
        public const float PassRadius = 3.5f;
        public const float LandingRadius = 7f;
        private const float ThrowSpeed = 80f;
        private const float ThrowUpSpeed = 5f;

        private float m_animDuration;
        private bool m_hasThrown;

        public static string GetDisplayPassDamage()
        {
            return (100f * PassDamageMult).ToString("n0");
        }

        public static string GetDisplayLandingDamage()
        {
            return (100f * LandingDamageMult).ToString("n0");
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Set on every peer, unlike most of the setup below, which only the authority does.
            m_canBeStunned = false;

            m_animDuration = GetAnimationTime(ThrowClipName);
            PlaySkillAnimation(ThrowAnimStateName, 0f, 0);

            if (isAuthority)
            {
                AddGravityDisableCounter();
                StartAimMode(m_animDuration);
                // Turning collision off lets the character hold bodies in its hand without pushing
                // them. OnExit turns it back on.
                SetCharacterCollisionEnabled(false);
            }
        }

        public override void Update()
        {
            base.Update();

            if (!isAuthority)
                return;

            characterMotor.velocity = Vector3.zero;
            characterDirection.moveVector = GetAimRayDirectionXZ();

            // Until the release, grabbed bodies are moved to the right hand every frame. After the
            // release they are left to their thrown-enemy components.
            if (!m_hasThrown)
            {
                BrolyGrabUtil.FollowGrabbedBodiesToHand(
                    characterBody.master,
                    GetNetworkHandler(),
                    GetRightHandBone(),
                    transform.position.y);

                if (fixedAge >= m_animDuration * ThrowReleaseTimeScaled)
                    BeginThrow();
            }

            // The exit waits for the full clip, so the release always happens before the state
            // leaves.
            if (fixedAge >= m_animDuration)
                outer.SetNextStateToMain();
        }

        private void BeginThrow()
        {
            m_hasThrown = true;
            // Dead bodies are dropped before the list is read, so only live grabbed bodies get a
            // thrown component.
            BrolyGrabUtil.RemoveDeadGrabbedBodies(characterBody.master);

            Vector3 throwDirection = GetAimRayDirection();
            // A zero aim falls back to the facing direction, so Normalize never receives a zero
            // vector.
            if (throwDirection == Vector3.zero)
                throwDirection = characterDirection.forward;
            throwDirection.Normalize();

            GetNetworkHandler().PlaySoundNetworked(gameObject, BrolySounds.brl_primary_swing_voices, 80, true);
            GetNetworkHandler().PlaySoundNetworked(gameObject, BrolySounds.brl_gigantic_strike_throw, 100);

            List<CharacterBody> grabbedBodies = BrolyGrabUtil.GetGrabbedBodies(characterBody.master);
            for (int i = 0, count = grabbedBodies.Count; i < count; i++)
            {
                CharacterBody target = grabbedBodies[i];
                if (target == null)
                    continue;

                // Slight spread so multiple enemies don't overlap perfectly.
                float spreadYaw = (i - (count - 1) * 0.5f) * 8f;
                // The spread centers on the aim. With three bodies, the yaws are -8°, 0° and +8°,
                // and a single body gets 0°.
                Vector3 spreadDirection = Quaternion.AngleAxis(spreadYaw, Vector3.up) * throwDirection;

                // Crit is rolled separately for each body. Each gets a velocity of 80 along its
                // spread direction plus 5 upward.
                GiganticStrikeThrownEnemy thrown = target.gameObject.AddComponent<GiganticStrikeThrownEnemy>();
                thrown.Launch(
                    gameObject,
                    GetNetworkHandler(),
                    damageStat,
                    RollCrit(),
                    spreadDirection * ThrowSpeed + Vector3.up * ThrowUpSpeed);
            }
        }

        /// <summary>
        /// Clearing the grabbed bodies here means the list is empty again after every throw, even
        /// if the state is interrupted before the release.
        /// </summary>
        public override void OnExit()
        {
            if (isAuthority)
            {
                RemoveGravityDisableCounter();
                BrolyGrabUtil.ClearGrabbedBodies(characterBody.master);
                PlaySkillAnimation("UpperIdle", 0f, 1);
                PlaySkillAnimation("Idle", 0.15f);
                SetCharacterCollisionEnabled(true);
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
