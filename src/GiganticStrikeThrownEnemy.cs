/*
 * Simulates an enemy thrown by a grab skill, as a component added to the thrown body. Launch
 * records the attacker, the damage inputs and the starting velocity. Each Update then applies
 * gravity, sphere-casts the move against world geometry, and pushes the new position to the body
 * through the network handler. Along the way it damages each enemy the body passes through once.
 * On reaching a wall or ground, it lands: it damages the thrown body and everything nearby, plays
 * impact effects, and removes itself.
 */
using NS_KingModUtilities;
using RoR2;
using RoR2.Audio;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NS_Broly
{
    public class GiganticStrikeThrownEnemy : MonoBehaviour
    {
        /// <summary>
        /// Downward acceleration in units per second squared. For example, after 0.5 s the vertical
        /// speed has dropped by 20.
        /// </summary>
        private const float ThrowGravity = 40f;

        private GameObject m_attacker;
        private CharacterBody m_attackerBody;
        private NetworkHandler m_networkHandler;
        private CharacterBody m_body;
        private float m_damageStat;
        private bool m_isCrit;
        private Vector3 m_position;
        private Vector3 m_velocity;
        private bool m_hasLanded;
        /// <summary>
        /// Groups already hit in flight, seeded with the thrown body's own group so it never
        /// damages itself while passing.
        /// </summary>
        private List<HurtBoxGroup> m_passedGroups;

        /// <summary>
        /// Must be called right after the component is added. Until then m_body is null, and the
        /// first Update destroys the component.
        /// </summary>
        public void Launch(GameObject attacker, NetworkHandler networkHandler, float damageStat, bool isCrit, Vector3 velocity)
        {
            m_attacker = attacker;
            m_attackerBody = attacker.GetComponent<CharacterBody>();
            m_networkHandler = networkHandler;
            m_body = GetComponent<CharacterBody>();
            m_damageStat = damageStat;
            m_isCrit = isCrit;
            m_velocity = velocity;
            m_position = m_body.corePosition;
            m_passedGroups = new List<HurtBoxGroup>();
            if (m_body.hurtBoxGroup != null)
            {
                m_passedGroups.Add(m_body.hurtBoxGroup);
            }
            // Starts the simulated position two body radii behind the core along the throw. For
            // example, a radius of 1 and a velocity along +z start it 2 units back on -z.
            m_position -= m_velocity.normalized * m_body.radius * 2f;
        }

        private void Update()
        {
            // Any missing reference or a dead body ends the flight with no landing damage.
            if (m_hasLanded || m_body == null || m_networkHandler == null || m_body.healthComponent == null || !m_body.healthComponent.alive)
            {
                Destroy(this);
                return;
            }
            m_velocity += Vector3.down * ThrowGravity * Time.deltaTime;
            Vector3 displacement = m_velocity * Time.deltaTime;
            // The move runs before the position is sent, so the body is never placed inside
            // geometry the cast found.
            bool hitWall = Move(displacement);
            m_networkHandler.SetGrabbedMotorPositions(new GameObject[]
            {
                m_body.gameObject
            }, m_position);

            if (hitWall || ShouldLand())
            {
                Land();
                return;
            }
            DamageOverlaps(m_position, GiganticStrike_Throw.PassRadius, GiganticStrike_Throw.PassDamageMult, DamageType.Generic, m_velocity.normalized * 400f, m_passedGroups);
        }

        /// <summary>
        /// Sweeps a sphere of at least 0.3 radius along the step. On a hit, the center is placed
        /// one radius off the surface along its normal and velocity is zeroed. It returns true so
        /// that Update lands.
        /// </summary>
        private bool Move(Vector3 displacement)
        {
            float distance = displacement.magnitude;
            // Very small steps skip the cast, so the direction is never computed from a near-zero
            // length.
            if (distance <= 0.0001f)
            {
                return false;
            }
            Vector3 direction = displacement / distance;
            float radius = Mathf.Max(0.3f, m_body.radius);
            if (Physics.SphereCast(m_position, radius, direction, out RaycastHit hitInfo, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                m_position = hitInfo.point + hitInfo.normal * radius;
                m_velocity = Vector3.zero;
                return true;
            }
            m_position += displacement;
            return false;
        }

        /// <summary>
        /// Looks one radius ahead along the velocity, so the body lands just before contact instead
        /// of a frame after it.
        /// </summary>
        private bool ShouldLand()
        {
            float radius = Mathf.Max(0.3f, m_body.radius);
            return Physics.SphereCast(m_position, radius, m_velocity.normalized, out RaycastHit _, radius, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
        }

        private void Land()
        {
            m_hasLanded = true;
            // The landing hit on the thrown body uses its current velocity as force, which is zero
            // when Move stopped it on a wall.
            DamageInfo damageInfo = new DamageInfo
            {
                damage = m_damageStat * GiganticStrike_Throw.LandingDamageMult,
                attacker = m_attacker,
                procCoefficient = 1f,
                position = m_position,
                crit = m_isCrit,
                damageType = DamageTypeCombo.Generic | DamageType.Stun1s,
                force = m_velocity
            };
            m_networkHandler.ApplyDamageNetworked(damageInfo, m_body.healthComponent.gameObject);
            MainPlugin.SpawnFX(BaseAssets.HitFX, m_position, Quaternion.identity);
            // A new exclusion list, so enemies already hit in flight can still be hit by the
            // landing. Only the thrown body is left out, because it was just damaged directly.
            List<HurtBoxGroup> alreadyDamaged = new List<HurtBoxGroup>();
            if (m_body.hurtBoxGroup != null)
            {
                alreadyDamaged.Add(m_body.hurtBoxGroup);
            }
            DamageOverlaps(m_position, GiganticStrike_Throw.LandingRadius, GiganticStrike_Throw.LandingDamageMult, DamageType.Stun1s, Vector3.down * 2000f, alreadyDamaged);
            EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/BeetleGuardGroundSlam"), new EffectData
            {
                origin = m_position,
                scale = m_body.radius
            }, true);
            m_networkHandler.PlaySoundNetworked(m_attacker, BaseSounds.hits_large);
            Destroy(this);
        }

        /// <summary>
        /// Damages each living, non-attacker hurt box group in the sphere once, and records it in
        /// alreadyDamaged so later calls with the same list skip it. Allies are skipped when
        /// friendly fire is off. Without an attacker body it does nothing.
        /// </summary>
        private void DamageOverlaps(Vector3 position, float radius, float damageMult, DamageType damageType, Vector3 force, List<HurtBoxGroup> alreadyDamaged)
        {
            if (m_attackerBody == null)
            {
                return;
            }
            Collider[] overlaps = Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask);
            // Only colliders that carry a HurtBox themselves are visited.
            foreach (Collider overlap in overlaps.Where(candidate => candidate.GetComponent<HurtBox>() != null))
            {
                HurtBox hurtBox = overlap.GetComponentInChildren<HurtBox>();
                if (hurtBox == null)
                {
                    continue;
                }
                if (hurtBox.healthComponent == null || hurtBox.healthComponent == m_attackerBody.healthComponent)
                {
                    continue;
                }
                if (!hurtBox.healthComponent.alive)
                {
                    continue;
                }
                if (alreadyDamaged.Where(group => group == hurtBox.hurtBoxGroup).Count() > 0)
                {
                    continue;
                }
                if (hurtBox.teamIndex == m_attackerBody.teamComponent.teamIndex && FriendlyFireManager.friendlyFireMode == FriendlyFireManager.FriendlyFireMode.Off)
                {
                    continue;
                }
                alreadyDamaged.Add(hurtBox.hurtBoxGroup);
                DamageInfo damageInfo = new DamageInfo
                {
                    damage = m_damageStat * damageMult,
                    attacker = m_attacker,
                    procCoefficient = 1f,
                    position = hurtBox.transform.position,
                    crit = m_isCrit,
                    damageType = DamageTypeCombo.Generic | damageType,
                    force = force
                };
                m_networkHandler.ApplyDamageNetworked(damageInfo, hurtBox.healthComponent.gameObject);
                MainPlugin.SpawnFX(BaseAssets.HitFX, hurtBox.collider.ClosestPoint(m_position), Quaternion.identity);
            }
        }
    }
}
