/*
 * Runs Broly's Ki Charge state on top of the shared Ki-charge skill, choosing the charge and end
 * effects by whether the current transformation is Legendary Super Saiyan and setting the charge
 * voice before the base state starts. On every charge update it first runs the base charge logic,
 * then shoves nearby hostile bodies outward with a small upward lift.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using R2API.Networking.Interfaces;
using RoR2;

namespace NS_Broly
{
    public class BrolyKichargeSkill : NS_KingModUtilities.KichargeSkill
    {
        public const float SkillCooldown = 8f;
        public const string SkillName = "Ki Charge";
        public const float EnemyPushRadius = 3f;
        public const float EnemyPushForcePerSecond = 5000f;

        public static string GetSkillDescription()
        {
            return ConstructSkillDescription(20f);
        }

        protected override GameObject GetKiChargeFXPrefab()
        {
            if (BrolyTransformationHandler.IsLegendarySuperSaiyan(GetTransformationHandler().GetCurrentTransformationState()))
                return BrolyAssets.BrolyKiCharge_LSSJ_FX;
            return BrolyAssets.BrolyKiChargeFX;
        }

        protected override GameObject GetKiChargeEndFXPrefab()
        {
            if (BrolyTransformationHandler.IsLegendarySuperSaiyan(GetTransformationHandler().GetCurrentTransformationState()))
                return BrolyAssets.BrolyKiChargeEnd_LSSJ_FX;
            return BrolyAssets.BrolyKiChargeEndFX;
        }

        protected override Color GetKiChargeColour()
        {
            return Color.green;
        }

        public override void OnEnter()
        {
            // Set before base.OnEnter so the base state already has this voice ID when it starts.
            m_chargeVoiceSoundID = BrolySounds.brl_charge_voices;
            base.OnEnter();
        }

        protected override void OnUpdateKiCharge(float effeciencyMult)
        {
            base.OnUpdateKiCharge(effeciencyMult);

            PushEnemiesAway();
        }

        /// <summary>
        /// Deduplicates by HurtBoxGroup so a body with several hurtboxes inside the sphere is
        /// pushed once per call; hurtboxes with no group are not deduplicated.
        /// </summary>
        void PushEnemiesAway()
        {
            Vector3 center = transform.position;
            Collider[] hits = Physics.OverlapSphere(center, EnemyPushRadius, LayerIndex.entityPrecise.mask);
            List<HurtBoxGroup> processedGroups = new List<HurtBoxGroup>();

            for (int i = 0; i < hits.Length; i++)
            {
                HurtBox hurtBox = hits[i].GetComponent<HurtBox>();
                if (hurtBox == null)
                    hurtBox = hits[i].GetComponentInChildren<HurtBox>();

                // The hurtbox may sit on a child of the hit collider; colliders with neither, or
                // with no health component, are skipped.
                if (hurtBox == null || hurtBox.healthComponent == null)
                    continue;

                if (hurtBox.healthComponent == healthComponent)
                    continue;

                // The group is checked here but only recorded after the team filter passes.
                if (hurtBox.hurtBoxGroup != null && processedGroups.Contains(hurtBox.hurtBoxGroup))
                    continue;

                if (hurtBox.teamIndex == teamComponent.teamIndex && FriendlyFireManager.friendlyFireMode == FriendlyFireManager.FriendlyFireMode.Off)
                    continue;

                if (hurtBox.hurtBoxGroup != null)
                    processedGroups.Add(hurtBox.hurtBoxGroup);

                Vector3 pushDirection = hurtBox.transform.position - transform.position;
                // A target almost exactly at the character's centre has no usable direction, so it
                // is pushed along world forward.
                if (pushDirection.sqrMagnitude < 0.0001f)
                    pushDirection = Vector3.forward;

                // Raising y to at least 0.35 before normalizing gives every push some lift: a flat
                // (1, 0, 0) becomes about (0.944, 0.330, 0).
                pushDirection.y = Mathf.Max(pushDirection.y, 0.35f);
                pushDirection.Normalize();

                PhysForceInfo physForceInfo = PhysForceInfo.Create();
                // With a fixed timestep of 0.02, each call applies a force of magnitude 5000 ×
                // 0.02 = 100.
                physForceInfo.force = pushDirection * (EnemyPushForcePerSecond * Time.fixedDeltaTime);
                physForceInfo.ignoreGroundStick = true;
                physForceInfo.disableAirControlUntilCollision = false;

                hurtBox.healthComponent.TakeDamageForce(physForceInfo);
            }
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.Pain;
        }
    }
}
