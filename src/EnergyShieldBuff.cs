/*
 * Defines a non-stacking buff and the hooks that give it effect. Register creates the BuffDef,
 * adds it through R2API and installs three hooks. Gaining the buff plays a sound and attaches a
 * shield effect, and losing the last stack removes that effect. On the server, damage to a buffed
 * body is reduced, or rejected when it comes from a projectile. s_buffDef stays null until
 * Register runs, and the damage hook does nothing while it is null.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using NS_KingModUtilities;
using NS_KingModUtilities.Networking;

namespace NS_Broly {
    public static class EnergyShieldBuff {
        public const string BuffName = "BrolyEnergyShield";
        public const float DamageReduction = 0.2f;

        public static BuffDef s_buffDef;

        public static void Register() {
            s_buffDef = ScriptableObject.CreateInstance<BuffDef>();
            s_buffDef.name = BuffName;
            s_buffDef.canStack = false;
            s_buffDef.isDebuff = false;
            s_buffDef.iconSprite = BaseAssets.UtilitySkillIcon;
            s_buffDef.buffColor = Color.white;

            R2API.ContentAddition.AddBuffDef(s_buffDef);

            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage_Hook;
            On.RoR2.CharacterBody.OnBuffFirstStackGained += CharacterBody_OnBuffFirstStackGained;
            On.RoR2.CharacterBody.OnBuffFinalStackLost += CharacterBody_OnBuffFinalStackLost;
        }

        private static void CharacterBody_OnBuffFirstStackGained(On.RoR2.CharacterBody.orig_OnBuffFirstStackGained orig, CharacterBody self, BuffDef buffDef) {
            // The original runs first; the sound and effect follow only for this buff.
            orig.Invoke(self, buffDef);

            if (buffDef != s_buffDef || self == null) {
                return;
            }

            self.GetComponent<NetworkHandler>().PlaySoundNetworked(self.gameObject, BrolySounds.brl_powered_shell_passive_start, 100, false);
            SpawnShieldFX(self);
        }

        private static void CharacterBody_OnBuffFinalStackLost(On.RoR2.CharacterBody.orig_OnBuffFinalStackLost orig, CharacterBody self, BuffDef buffDef) {
            orig.Invoke(self, buffDef);

            if (buffDef != s_buffDef || self == null) {
                return;
            }

            DestroyShieldFX(self);
        }

        /// <summary>
        /// One shield effect per body. An entry is removed when the buff ends, and the entries of
        /// destroyed bodies when the next effect is spawned.
        /// </summary>
        private static readonly Dictionary<CharacterBody, GameObject> s_activeShieldFX = new Dictionary<CharacterBody, GameObject>();

        private static void SpawnShieldFX(CharacterBody body) {
            // A body that already has a live effect keeps it, so a second gain does not stack
            // effects.
            if (s_activeShieldFX.TryGetValue(body, out GameObject existing) && existing != null) {
                return;
            }

            // Destroyed bodies compare equal to null under Unity's object rules. The keys are
            // copied to a list because a dictionary cannot be changed while its keys are
            // enumerated.
            foreach (CharacterBody stale in new List<CharacterBody>(s_activeShieldFX.Keys)) {
                if (stale == null) {
                    s_activeShieldFX.Remove(stale);
                }
            }

            GameObject fx = MainPlugin.SpawnFX(BrolyAssets.BrolyEnergyShieldFX, body.transform.position, Quaternion.identity, -1f);
            // If no effect spawned, nothing is recorded and the next gain tries again.
            if (fx == null) {
                return;
            }

            fx.transform.SetParent(body.transform);
            // The effect is parented to the body, 0.7 units up, so it follows the body.
            fx.transform.localPosition = Vector3.up * 0.7f;
            s_activeShieldFX[body] = fx;
        }

        private static void DestroyShieldFX(CharacterBody body) {
            if (!s_activeShieldFX.TryGetValue(body, out GameObject fx)) {
                return;
            }

            // The entry is removed even when the effect object is already gone.
            s_activeShieldFX.Remove(body);

            if (fx != null) {
                UnityEngine.Object.Destroy(fx);
            }
        }

        private static void HealthComponent_TakeDamage_Hook(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo) {
        // Applies only on the server, to a body holding the buff, and to damage not already
        // rejected.
        if (NetworkServer.active && self != null && self.body != null && s_buffDef != null && self.body.HasBuff(s_buffDef) && damageInfo != null && !damageInfo.rejected) {
            // Any damage whose inflictor carries a ProjectileController is rejected outright.
            if (damageInfo.inflictor != null && damageInfo.inflictor.GetComponent<ProjectileController>() != null) {
                damageInfo.rejected = true;
            } else {
                // Other damage is scaled by 0.8, so a 50-damage hit lands as 40.
                damageInfo.damage *= 0.8f;
            }
        }

            // The original always runs, with the possibly changed damage info.
            orig.Invoke(self, damageInfo);
        }
    }
}
