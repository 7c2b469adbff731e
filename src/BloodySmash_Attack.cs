/*
 * Runs the follow-up strike of a grab. The character is lifted above the tallest grabbed body and
 * held still in the air. Partway through the attack clip it deals one hit to every grabbed body,
 * then returns to the main state when the clip ends. Movement, damage and sound run only on the
 * authority, while the animation plays on every instance. Gravity is disabled in OnEnter and
 * restored in OnExit, which also clears the grab list and re-enables collision, so the grab ends
 * with this state however it exits.
 */
using NS_KingModUtilities;
using NS_KingModUtilities.Networking;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using EntityStates;

namespace NS_Broly {
    public class BloodySmash_Attack : CharacterModSkillState {
        public const string AttackAnimStateName = "Bloody_Smash_Skill_Attack";
        public const string AttackAnimClipName = "BRL_Grab_Attack";
        /// <summary>
        /// Fraction of the clip length at which the hit lands: with a 2 s clip, the hit fires once
        /// fixedAge reaches 0.3 s.
        /// </summary>
        public const float AttackHitTimeScaled = 0.15f;

        private float m_animDuration;
        private bool m_hasDamaged;

        public override void OnEnter() {
            base.OnEnter();

            m_canBeStunned = false;

            m_animDuration = GetAnimationTime(AttackAnimClipName);

            PlaySkillAnimation(AttackAnimStateName, 0f);

            if (isAuthority) {
                SetCharacterCollisionEnabled(false);
                AddGravityDisableCounter();
                GetNetworkHandler().PlaySoundNetworked(gameObject, BaseSounds.transmission);

                TeleportAboveTallestGrabbedEnemy();
            }
        }

        private void TeleportAboveTallestGrabbedEnemy() {
            // Dead bodies are pruned first, so the height search only sees living grabs.
            BrolyGrabUtil.RemoveDeadGrabbedBodies(characterBody.master);

            CharacterBody tallestBody = null;
            float maxHeight = 0f;

            List<CharacterBody> grabbedBodies = BrolyGrabUtil.GetGrabbedBodies(characterBody.master);
            for (int i = 0; i < grabbedBodies.Count; i++) {
                CharacterBody body = grabbedBodies[i];
                if (body == null) {
                    continue;
                }

                float height = GetBodyHeight(body);
                // The first non-null body is taken whatever its height, and later bodies replace
                // it only when strictly taller, so a tie keeps the earlier body.
                if (tallestBody == null || height > maxHeight) {
                    tallestBody = body;
                    maxHeight = height;
                }
            }

            // With no usable grabbed body, the character stays where it is.
            if (tallestBody == null) {
                return;
            }

            Vector3 teleportPos = transform.position;
            // The character rises by three quarters of the tallest height, so a 4-unit capsule
            // lifts it 3 units.
            teleportPos.y += maxHeight * 0.75f;

            characterMotor.Motor.SetPosition(teleportPos);
            // The motor is ungrounded and its velocity zeroed, so the attack starts stationary at
            // the new height.
            characterMotor.Motor.ForceUnground();
            characterMotor.velocity = Vector3.zero;
        }

        /// <summary>
        /// Height comes from the motor capsule if there is one, then from a CapsuleCollider, and
        /// finally from the body radius when neither exists.
        /// </summary>
        private static float GetBodyHeight(CharacterBody body) {
            if (body.characterMotor != null) {
                return body.characterMotor.capsuleHeight;
            }

            CapsuleCollider capsule = body.GetComponent<CapsuleCollider>();
            if (capsule != null) {
                return capsule.height;
            }

            return body.radius;
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (!isAuthority) {
                return;
            }

            // Velocity is zeroed every tick, which, with gravity disabled, holds the character in
            // place while it turns toward the horizontal aim direction.
            characterMotor.velocity = Vector3.zero;
            characterDirection.moveVector = GetAimRayDirectionXZ();

            // m_hasDamaged makes the hit fire on one tick only; dead grabs are pruned again just
            // before it.
            if (!m_hasDamaged && fixedAge >= m_animDuration * AttackHitTimeScaled) {
                BrolyGrabUtil.RemoveDeadGrabbedBodies(characterBody.master);
                BrolyGrabUtil.DamageGrabbedBodies(characterBody.master, GetNetworkHandler(), gameObject, damageStat, RollCrit(), BrolyGrabUtil.AttackDamageMult, true);
                GetNetworkHandler().PlaySoundNetworked(gameObject, BaseSounds.hits_medium);
                m_hasDamaged = true;
            }

            if (fixedAge >= m_animDuration) {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit() {
            if (isAuthority) {
                // Pairs with the gravity-disable counter added in OnEnter.
                RemoveGravityDisableCounter();
                BrolyGrabUtil.ClearGrabbedBodies(characterBody.master);
                PlaySkillAnimation("UpperIdle", 0f, 1);
                PlaySkillAnimation("Idle", AttackHitTimeScaled, 0);
                SetCharacterCollisionEnabled(true);
            }

            base.OnExit();
        }

        /// <summary>
        /// Only interrupts of PrioritySkill or higher can end this state early.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.PrioritySkill;
        }
    }
}
