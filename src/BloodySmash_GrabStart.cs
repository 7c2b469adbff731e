/*
 * Runs the opening of a grab skill: the character lunges along its aim, pulls eligible enemies in
 * front into a grab list, and holds them at its right hand. On enter the list kept in
 * BrolyGrabUtil for this character's master is cleared, so grabs from an earlier use never carry
 * over. Each Update on the authority drives the lunge window, grabs, and moves the held bodies to
 * the hand. At 60% of the start clip, any living grabbed body hands control to the follow-up
 * state. Otherwise the state returns to main when the clip ends.
 */
using EntityStates;
using NS_KingModUtilities;
using R2API;
using RoR2;
using RoR2.Audio;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace NS_Broly
{
    public class BloodySmash_GrabStart : CharacterModSkillState
    {
        public const float SkillCooldown = 5f;

        public const string SkillName = "Bloody Smash";

        public const float BaseKiCost = 20f;

        public const string StartAnimStateName = "Bloody_Smash_Skill_Start";

        public const string StartClipName = "BRL_Grab_Start";

        public const float MaxLungeSpeed = 55f;

        public const float GrabRadius = 3.2f;

        public const float GrabForwardOffset = 2f;

        public const float GrabMaxYDiff = 3f;

        private float m_animDuration;
        /// <summary>
        /// Hurt box groups already taken during this use, so a target with several colliders is
        /// grabbed only once per lunge.
        /// </summary>
        private readonly List<HurtBoxGroup> m_grabbedGroups = new List<HurtBoxGroup>();
        /// <summary>
        /// Scratch list rebuilt on each grab pass and passed to BrolyGrabUtil in one call.
        /// </summary>
        private readonly List<CharacterBody> m_newGrabbedBodies = new List<CharacterBody>();
        /// <summary>
        /// Lunge direction fixed on enter, so turning during the lunge does not steer it.
        /// </summary>
        private Vector3 m_grabDirection = Vector3.zero;
        /// <summary>
        /// Set only when switching to the follow-up, which tells OnExit to keep the shared grab
        /// list for the next state.
        /// </summary>
        private bool m_transitioningToFollowUp = false;

        public static string GetSkillDescription() => MainPlugin.CreateKiCostDescription(BaseKiCost.ToString("n0")) + "\nLunge forward and grab enemies, then slam them into the ground, dealing " + MainPlugin.CreateDamageDescription(GetDisplaySlamDamage()) + "!" +
            "\nHold the skill to follow up with another attack, dealing " + MainPlugin.CreateDamageDescription(GetDisplayAttackDamage()) + "!\n";

        public static string GetDisplaySlamDamage() => (800f).ToString();

        public static string GetDisplayAttackDamage() => (600f).ToString();

        public override void OnEnter()
        {
            base.OnEnter();
            BrolyGrabUtil.ClearGrabbedBodies(base.characterBody.master);
            m_grabbedGroups.Clear();

            m_canBeStunned = false;
            // The clip length sets every timing window below: the lunge runs from 25% to 60% of
            // it.
            m_animDuration = base.GetAnimationTime(StartClipName);
            base.PlaySkillAnimation(GetGrabStartAnimStateName(), 0.1f);
            if (base.isAuthority)
            {
                // Gravity and character collision are turned off for the lunge, and OnExit turns
                // both back on. Without that, the character could stay floating or pass through
                // others.
                base.AddGravityDisableCounter();
                base.StartAimMode(m_animDuration);
                base.GetNetworkHandler().PlaySoundNetworked(base.gameObject, BaseSounds.primary_swing_0);
                base.GetNetworkHandler().PlaySoundNetworked(base.gameObject, BrolySounds.brl_primary_swing_voices, 80U, true);
                base.SetCharacterCollisionEnabled(false);
                m_grabDirection = base.GetAimRayDirection();
                // An aim ray of zero length falls back to the facing direction so that Normalize
                // has a usable vector.
                if (m_grabDirection == Vector3.zero)
                {
                    m_grabDirection = base.characterDirection.forward;
                }
                m_grabDirection.Normalize();
            }
        }

        public override void Update()
        {
            base.Update();
            if (!base.isAuthority)
            {
                return;
            }

            // For example, with a 1.2 s clip the lunge runs from 0.3 s to 0.72 s. Its speed starts
            // at MaxLungeSpeed and is scaled toward zero by the state-duration ratio. Grabs are
            // tried on every frame in that window.
            if (base.fixedAge >= m_animDuration * 0.25f && base.fixedAge < m_animDuration * 0.6f)
            {
                base.characterMotor.Motor.ForceUnground();
                base.characterDirection.moveVector = m_grabDirection;
                base.characterMotor.velocity = m_grabDirection * Mathf.Lerp(MaxLungeSpeed, 0.0f, base.GetStateDurationRatio(m_animDuration));
                TryGrabEnemiesInFront();
            }
            else
            {
                // Outside the window, velocity is eased toward zero, so the end of the lunge does
                // not stop dead.
                base.characterMotor.velocity = Vector3.Lerp(base.characterMotor.velocity, Vector3.zero, base.GetStateDurationRatio(m_animDuration * 0.25f));
            }

            // The hand target is given the character's feet height, so held bodies are never
            // pulled below the character.
            BrolyGrabUtil.FollowGrabbedBodiesToHand(base.characterBody.master, base.GetNetworkHandler(), base.GetRightHandBone(), base.transform.position.y);

            if (base.fixedAge >= m_animDuration * 0.6f)
            {
                base.characterMotor.velocity = Vector3.zero;
                // Past 60%, the character is stopped. Only a living grabbed body moves on to the
                // follow-up; a miss plays out the rest of the clip.
                if (BrolyGrabUtil.IsGrabbingAliveBodies(base.characterBody.master))
                {
                    m_transitioningToFollowUp = true;
                    this.outer.SetNextState(CreateFollowUpState());
                }
            }

            if (base.fixedAge >= m_animDuration)
            {
                this.outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Collects new grab targets from a sphere two units ahead and one up. Each candidate must
        /// pass every filter, and the bodies that pass are added to the shared list in one batch.
        /// </summary>
        private void TryGrabEnemiesInFront()
        {
            m_newGrabbedBodies.Clear();
            var center = base.transform.position + base.characterDirection.forward * 2f + Vector3.up;
            var overlaps = Physics.OverlapSphere(center, GrabRadius, LayerIndex.entityPrecise.mask);
            // Keeps only colliders whose closest point is within GrabMaxYDiff vertically of the
            // character's feet.
            overlaps = overlaps.Where(x => Mathf.Abs(x.ClosestPoint(base.transform.position).y - base.transform.position.y) <= GrabMaxYDiff).ToArray();
            var attackerForward = base.characterDirection.forward;
            for (int i = 0; i < overlaps.Length; i++)
            {
                var hurtBox = overlaps[i].GetComponent<HurtBox>();
                if (hurtBox == null)
                {
                    hurtBox = overlaps[i].GetComponentInChildren<HurtBox>();
                }
                if (hurtBox == null)
                {
                    continue;
                }
                if (hurtBox.healthComponent == base.healthComponent)
                {
                    continue;
                }
                if (hurtBox.healthComponent == null || !hurtBox.healthComponent.alive)
                {
                    continue;
                }
                if (m_grabbedGroups.Where(x => x == hurtBox.hurtBoxGroup).Count() > 0)
                {
                    continue;
                }
                if (hurtBox.teamIndex == base.teamComponent.teamIndex && FriendlyFireManager.friendlyFireMode == FriendlyFireManager.FriendlyFireMode.Off)
                {
                    continue;
                }

                Vector3 toTarget = hurtBox.transform.position - base.transform.position;
                toTarget.y = 0;
                // Skips targets behind the character on the horizontal plane. A target straight
                // above or below gives a zero vector and is not rejected here.
                if (toTarget != Vector3.zero && Vector3.Dot(toTarget.normalized, attackerForward) < 0f)
                {
                    continue;
                }

                CharacterBody grabbedBody = hurtBox.healthComponent.body;
                if (grabbedBody == null)
                {
                    continue;
                }
                if (BrolyGrabUtil.IsWormBody(grabbedBody))
                {
                    continue;
                }
                if (BrolyGrabUtil.IsSolusDistributor(grabbedBody))
                {
                    continue;
                }
                // Bosses and champions are grabbable only while the current Regular transformation
                // passes IsLegendarySuperSaiyan.
                if ((grabbedBody.isBoss || grabbedBody.isChampion) && !BrolyTransformationHandler.IsLegendarySuperSaiyan(base.GetTransformationHandler().GetCurrentTransformationState(ETransformationType.Regular)))
                {
                    continue;
                }

                m_grabbedGroups.Add(hurtBox.hurtBoxGroup);
                m_newGrabbedBodies.Add(grabbedBody);
                base.GetNetworkHandler().PlaySoundNetworked(base.gameObject, BrolySounds.brl_grab_success);

                var setStateOnHurt = grabbedBody.GetComponent<SetStateOnHurt>();
                if (setStateOnHurt != null)
                {
                    // The grabbed body is stunned, so it cannot act while held.
                    setStateOnHurt.SetStun(BrolyGrabUtil.GrabStunDuration);
                }
            }
            BrolyGrabUtil.AddGrabbedBodies(base.characterBody.master, m_newGrabbedBodies);
        }

        public override void OnExit()
        {
            // OnExit resets the animation, gravity and collision. It clears the grab list unless
            // the follow-up still needs it.
            if (base.isAuthority)
            {
                base.PlaySkillAnimation("Idle", 0.1f);
                base.characterMotor.velocity = Vector3.zero;
                base.RemoveGravityDisableCounter();
                if (!m_transitioningToFollowUp)
                {
                    BrolyGrabUtil.ClearGrabbedBodies(base.characterBody.master);
                }
                base.SetCharacterCollisionEnabled(true);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        /// <summary>
        /// Subclasses can swap the start animation and the follow-up state through these two hooks.
        /// </summary>
        protected virtual string GetGrabStartAnimStateName() => StartAnimStateName;

        protected virtual EntityState CreateFollowUpState() => new BloodySmash_GrabSlam();
    }
}
