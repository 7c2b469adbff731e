/*
 * Implements the Powered Shell skill: on entry the authority plays the start sound and applies the
 * energy-shield buff for 5 seconds through the network handler. The character cannot be stunned
 * during the state, and its velocity is held at zero until 0.75 seconds pass. The state then
 * returns to the main state, and exiting restores the Idle animation.
 */
using EntityStates;
using R2API;
using UnityEngine;
using NS_KingModUtilities;
using RoR2;

namespace NS_Broly
{
    public class EnergyShieldSkill : CharacterModSkillState
    {
        public const string SkillName = "Powered Shell";
        public const string AnimStateName = "Powered_Shell_Skill";

        public const float KiPercentCost = 0.3f;
        public const float SkillDuration = 0.75f;
        public const float BuffDuration = 5f;

        public static string GetSkillDescription()
        {
            // The percentage shown is the buff's DamageReduction; the damage hook applies its own
            // 0.8 multiplier.
            return $"{MainPlugin.CreatePercentKiCostDescription(KiPercentCost)}\nForm an energy shield that protects you from attacks.\n{MainPlugin.ColorText("Blocks projectiles and reduces damage taken by " + KingUtil.MultToPercent(EnergyShieldBuff.DamageReduction).ToString("n0") + "% for " + BuffDuration.ToString("0.#") + " seconds", "#03f4fc")}";
        }

        public override void OnEnter()
        {
            base.OnEnter();

            m_canBeStunned = false;

            PlaySkillAnimation(AnimStateName, 0.1f, 0);

            // Only the authority sends the networked sound and buff, so each is sent once per use
            // rather than once per client.
            if (isAuthority)
            {
                base.GetNetworkHandler().PlaySoundNetworked(base.characterBody.gameObject, BrolySounds.brl_powered_shell_start, 100);
                base.GetNetworkHandler().ApplyBuffNetworked(base.characterBody.gameObject, EnergyShieldBuff.s_buffDef, BuffDuration);
            }
        }

        public override void Update()
        {
            base.Update();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!isAuthority)
                return;

            // Zeroed every fixed tick, so the character stays still for the whole 0.75 s cast.
            characterMotor.velocity = Vector3.zero;

            if (fixedAge >= SkillDuration)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            PlaySkillAnimation("Idle", 0.1f, 0);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
