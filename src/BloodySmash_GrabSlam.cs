/*
 * Drives the slam of a grab. The character rises briefly and then falls ever faster, with grabbed
 * bodies held at the right hand. On touching ground after 30% of the clip, it damages the grabbed
 * bodies and everything else in a sphere around its feet. Pressing the secondary skill input at
 * any time marks a follow-up. From 75% of the clip, that follow-up hands over to
 * BloodySmash_Attack if a grabbed body is still alive; otherwise the state returns to main when
 * the clip ends. m_transitioningToAttack tells OnExit to keep the grab list for
 * BloodySmash_Attack.
 */
using NS_KingModUtilities;
using NS_KingModUtilities.Networking;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using EntityStates;

namespace NS_Broly {
    public class BloodySmash_GrabSlam : CharacterModSkillState {
        public const string SlamAnimStateName = "Bloody_Smash_Skill_Slam";
        public const string SlamClipName = "BRL_Grab_Slam";
        public const float SlamHitTimeScaled = 0.3f;
        public const float SlamRadius = 6f;

        private float m_animDuration;
        private bool m_hasDamaged;
        private bool m_wantsFollowUp;
        private bool m_transitioningToAttack;

        public override void OnEnter() {
            base.OnEnter();

            m_canBeStunned = false;

            m_animDuration = GetAnimationTime(SlamClipName);

            PlaySkillAnimation(SlamAnimStateName, 0f);

            if (isAuthority) {
                AddGravityDisableCounter();
                StartAimMode(m_animDuration, true);
                m_characterModelSwap.SetLockHipPosition(true, new Vector3(0f, 0f, 0f));
                SetCharacterCollisionEnabled(false);
                GetNetworkHandler().PlaySoundNetworked(gameObject, BrolySounds.brl_laughs, 50, true);
            }
        }

        public override void Update() {
            base.Update();
            if (!isAuthority) {
                return;
            }

            // Speed runs from -50 to 200 over the clip and is negated below. That gives 50 upward
            // at the start, zero at 20% of the clip, 75 downward at half and 200 downward at the
            // end.
            float fallSpeed = Mathf.Lerp(-50f, 200f, fixedAge / m_animDuration);

            // The press is latched, so releasing the button later still counts.
            if (inputBank.skill2.down) {
                m_wantsFollowUp = true;
            }

            if (!m_hasDamaged) {
                // The horizontal aim direction adds a small sideways drift to the vertical motion.
                characterMotor.velocity = new Vector3(0f, -fallSpeed, 0f) + GetAimRayDirectionXZ();
                characterDirection.moveVector = characterMotor.velocity.normalized;

                // Grabbed bodies are moved to the right hand bone every frame until the slam
                // lands.
                BrolyGrabUtil.FollowGrabbedBodiesToHand(characterBody.master, GetNetworkHandler(), GetRightHandBone(), transform.position.y);

                // The hit needs both 30% of the clip and ground contact; if the character never
                // lands, no slam damage is dealt.
                if (fixedAge >= m_animDuration * SlamHitTimeScaled && characterMotor.isGrounded) {
                    DealSlamDamage();
                }
            } else {
                // After impact, the character is held still.
                characterMotor.velocity = Vector3.zero;
                characterDirection.moveVector = Vector3.zero;
            }

            // From 75% of the clip, a latched follow-up with living grabs leaves early for the
            // attack.
            if (fixedAge >= m_animDuration * 0.75f && BrolyGrabUtil.IsGrabbingAliveBodies(characterBody.master) && m_wantsFollowUp) {
                m_transitioningToAttack = true;
                outer.SetNextState(new BloodySmash_Attack());
            }

            // At clip end the follow-up is checked once more; otherwise control returns to main.
            if (fixedAge >= m_animDuration) {
                if (m_wantsFollowUp && BrolyGrabUtil.IsGrabbingAliveBodies(characterBody.master)) {
                    m_transitioningToAttack = true;
                    outer.SetNextState(new BloodySmash_Attack());
                } else {
                    outer.SetNextStateToMain();
                }
            }
        }

        private void DealSlamDamage() {
            Vector3 impactPosition = characterBody.footPosition;

            BrolyGrabUtil.RemoveDeadGrabbedBodies(characterBody.master);

            // Hurt box groups of the grabbed bodies are gathered so the area damage below skips
            // them, since they are hit directly just before it; null bodies give null entries.
            List<HurtBoxGroup> grabbedHurtGroups = BrolyGrabUtil.GetGrabbedBodies(characterBody.master).ConvertAll(x => {
                if (x == null) {
                    return null;
                }
                return x.hurtBoxGroup;
            });

            BrolyGrabUtil.DamageGrabbedBodies(characterBody.master, GetNetworkHandler(), gameObject, damageStat, RollCrit(), BrolyGrabUtil.SlamDamageMult);

            // The sphere hits anything else within 6 units of the feet, stunning for one second
            // and pushing downward.
            ColliderDamage(Physics.OverlapSphere(impactPosition, SlamRadius, LayerIndex.entityPrecise.mask), BrolyGrabUtil.SlamDamageMult, 1f, 0f, DamageType.Stun1s, forceDirection: Vector3.down * 2000f,
                ignoreHurtBoxGroups: grabbedHurtGroups);

            EffectManager.SpawnEffect(
                LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/BeetleGuardGroundSlam"),
                new EffectData { origin = impactPosition, scale = characterBody.radius },
                true
            );
            GetNetworkHandler().PlaySoundNetworked(gameObject, BaseSounds.hits_large);

            m_hasDamaged = true;
        }

        public override void OnExit() {
            if (isAuthority) {
                RemoveGravityDisableCounter();
                m_characterModelSwap.SetLockHipPosition(false, new Vector3());

                // When handing over to the attack, the grabbed bodies and the current animation
                // are kept for it.
                if (!m_transitioningToAttack) {
                    BrolyGrabUtil.ClearGrabbedBodies(characterBody.master);
                    PlaySkillAnimation("UpperIdle", 0f, 1);
                    PlaySkillAnimation("Idle", 0.15f, 0);
                }

                // Collision is restored either way; BloodySmash_Attack disables it again on entry.
                SetCharacterCollisionEnabled(true);
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.PrioritySkill;
        }
    }
}
