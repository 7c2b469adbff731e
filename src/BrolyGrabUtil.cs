/*
 * Keeps each character master's list of grabbed bodies in one static dictionary, so the grab
 * start, follow-up and throw states all share the same set across transitions. The states add
 * bodies, prune dead ones, pin them to a hand position through the network handler, and damage
 * them. Helpers also exclude some body kinds from grabbing. A master with no entry reads as a
 * shared empty list.
 */
using NS_KingModUtilities;
using RoR2;
using RoR2.DLC3;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NS_Broly
{
    public static class BrolyGrabUtil
    {
        /// <summary>
        /// Keyed by master rather than body, and shared by every grab state. An entry is created
        /// only by AddGrabbedBodies and removed only by ClearGrabbedBodies.
        /// </summary>
        public static readonly Dictionary<CharacterMaster, List<CharacterBody>> GrabbedBodies = new Dictionary<CharacterMaster, List<CharacterBody>>();
        /// <summary>
        /// Returned for any owner without an entry. Callers must not add to it, and
        /// RemoveDeadGrabbedBodies checks for it by reference.
        /// </summary>
        private static readonly List<CharacterBody> s_noGrabbedBodies = new List<CharacterBody>();

        public const float SlamDamageMult = 8f;

        public const float AttackDamageMult = 6f;

        public const float GrabStunDuration = 2f;

        /// <summary>
        /// Creates the owner's list on first use. Null bodies and bodies already held are skipped,
        /// so repeated grab passes never add duplicates. Empty or null input does nothing.
        /// </summary>
        public static void AddGrabbedBodies(CharacterMaster owner, List<CharacterBody> bodies)
        {
            if (owner == null || bodies == null || bodies.Count <= 0)
            {
                return;
            }

            if (!GrabbedBodies.TryGetValue(owner, out var owned))
            {
                owned = new List<CharacterBody>();
                GrabbedBodies[owner] = owned;
            }

            for (int i = 0; i < bodies.Count; i++)
            {
                var body = bodies[i];
                if (body == null || owned.Contains(body))
                {
                    continue;
                }
                owned.Add(body);
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so callers see and make changes to the live
        /// grab set.
        /// </summary>
        public static List<CharacterBody> GetGrabbedBodies(CharacterMaster owner)
        {
            if (owner != null && GrabbedBodies.TryGetValue(owner, out var owned))
            {
                return owned;
            }
            return s_noGrabbedBodies;
        }

        public static void ClearGrabbedBodies(CharacterMaster owner)
        {
            if (owner == null)
            {
                return;
            }
            GrabbedBodies.Remove(owner);
        }

        public static void RemoveDeadGrabbedBodies(CharacterMaster owner)
        {
            var grabbedBodies = GetGrabbedBodies(owner);
            if (ReferenceEquals(grabbedBodies, s_noGrabbedBodies))
            {
                return;
            }
            // Drops destroyed bodies, bodies without a health component, and dead bodies. Callers
            // prune this way before moving or damaging.
            grabbedBodies.RemoveAll(body => body == null || body.healthComponent == null || !body.healthComponent.alive);
        }

        public static bool IsGrabbingAliveBodies(CharacterMaster owner)
        {
            RemoveDeadGrabbedBodies(owner);
            return GetGrabbedBodies(owner).Count > 0;
        }

        public static bool IsWormBody(CharacterBody body)
        {
            if (body == null)
            {
                return false;
            }
            // Searches the whole hierarchy from the root, inactive children included, because the
            // worm position components may sit on another object than the body.
            Transform root = body.transform.root;
            return root.GetComponentInChildren<WormBodyPositions>(true) != null
                || root.GetComponentInChildren<WormBodyPositions2>(true) != null
                || root.GetComponentInChildren<WormBodyPositionsDriver>(true) != null;
        }

        public static bool IsSolusDistributor(CharacterBody body)
        {
            if (body == null)
            {
                return false;
            }
            // Without that DLC prefab loaded, nothing counts as this body.
            if (DLC3Content.BodyPrefabs.MinePodBody == null)
            {
                return false;
            }
            return body.bodyIndex == DLC3Content.BodyPrefabs.MinePodBody.bodyIndex;
        }

        public static void FollowGrabbedBodiesToHand(CharacterMaster owner, NetworkHandler networkHandler, Transform grabHand, float minimumY)
        {
            RemoveDeadGrabbedBodies(owner);
            var grabbedBodies = GetGrabbedBodies(owner);
            if (grabHand == null || grabbedBodies.Count == 0)
            {
                return;
            }

            Vector3 handPosition = grabHand.position;
            // Clamping to the range from minimumY up to the hand's own height only raises the
            // target when the hand dips below minimumY, so it works as a floor.
            handPosition.y = Mathf.Clamp(handPosition.y, minimumY, handPosition.y);
            var grabbedBodyGameObjects = grabbedBodies.ConvertAll(cb => cb.gameObject).ToArray();
            if (networkHandler != null)
            {
                networkHandler.CmdSetGrabbedMotorPositions(grabbedBodyGameObjects, handPosition);
            }
        }

        /// <summary>
        /// Hits every living grabbed body for damageStatValue times damageMult with a 1 s stun and
        /// a downward push of 2000. For example, a damage stat of 12 with SlamDamageMult 8 deals 96
        /// to each body. Swing sound and FX play once, whatever the body count.
        /// </summary>
        public static void DamageGrabbedBodies(CharacterMaster owner, NetworkHandler networkHandler, GameObject attacker, float damageStatValue, bool isCrit, float damageMult, bool playAttackFx = true)
        {
            RemoveDeadGrabbedBodies(owner);
            var grabbedBodies = GetGrabbedBodies(owner);
            Vector3 force = Vector3.down * 2000f;
            for (int i = 0; i < grabbedBodies.Count; i++)
            {
                var grabbedBody = grabbedBodies[i];
                if (grabbedBody == null || grabbedBody.healthComponent == null)
                {
                    continue;
                }

                DamageInfo damageInfo = new DamageInfo
                {
                    damage = damageStatValue * damageMult,
                    attacker = attacker,
                    procCoefficient = 1f,
                    position = grabbedBody.corePosition,
                    crit = isCrit,
                    damageType = DamageTypeCombo.Generic | DamageType.Stun1s,
                    force = force
                };
                networkHandler.ApplyDamageNetworked(damageInfo, grabbedBody.healthComponent.gameObject);
                MainPlugin.SpawnFX(BaseAssets.HitFX, grabbedBody.corePosition, Quaternion.identity);
            }

            if (playAttackFx)
            {
                networkHandler.PlaySoundNetworked(attacker, BaseSounds.primary_swing_0);
                networkHandler.PlaySoundNetworked(attacker, BrolySounds.brl_primary_swing_voices, 80U, true);
                networkHandler.SpawnFXNetworked(BaseAssets.PrimaryAttackFX, attacker.transform.position, Quaternion.identity, 2f, -1f);
            }
        }
    }
}
