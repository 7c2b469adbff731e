/*
 * Adapts MeleeStrikeSkill to this character by overriding its hooks. The overrides supply padded
 * clip names, a single swing voice, a seven-step attack table and hip locking at the zero offset.
 * The description is the base one, unchanged.
 */
using EntityStates;
using NS_KingModUtilities;
using UnityEngine;

namespace NS_Broly {
    public class BrolyMeleeStrikeSkill : MeleeStrikeSkill {
        public const float SkillCooldown = 1f;
        public new const string SkillName = "Gigantic Strike";

        public static new string GetSkillDescription() {
            return MeleeStrikeSkill.GetBaseSkillDescription();
        }

        /// <summary>
        /// Pads the number to three digits: 3 becomes EIB_ATC_003 and 10 becomes EIB_ATC_010.
        /// Values of 100 or more get four digits.
        /// </summary>
        protected override string ConstructMeleeAttackAnimName(int num) {
            if (num < 10) {
                return $"EIB_ATC_00{num}";
            } else {
                return $"EIB_ATC_0{num}";
            }
        }

        /// <summary>
        /// Every voice index returns the same sound ID.
        /// </summary>
        protected override uint GetSwingVoiceSoundID(int voiceIdx) {
            return BrolySounds.brl_primary_swing_voices;
        }

        /// <summary>
        /// The table has seven steps. State index and clip number match except at the first step,
        /// which uses clip 10, and the last, which uses clip 8.
        /// </summary>
        protected override void InitMeleeAttackData() {
            m_meleeAttacks = new MeleeAttackData[] {
                new MeleeAttackData(ConstructMeleeAttackAnimStateName(0), ConstructMeleeAttackAnimName(10), 0, BaseSounds.primary_swing_0, 0, 0.21f, 0.25f),
                new MeleeAttackData(ConstructMeleeAttackAnimStateName(1), ConstructMeleeAttackAnimName(1), 0, BaseSounds.primary_swing_0, 1, 0.25f, 0.25f, false),
                new MeleeAttackData(ConstructMeleeAttackAnimStateName(2), ConstructMeleeAttackAnimName(2), 0, BaseSounds.primary_swing_0, 0, 0.29f, 0.25f),
                new MeleeAttackData(ConstructMeleeAttackAnimStateName(3), ConstructMeleeAttackAnimName(3), 0, BaseSounds.primary_swing_0, 1, 0.16f, 0.25f, false),
                new MeleeAttackData(ConstructMeleeAttackAnimStateName(4), ConstructMeleeAttackAnimName(4), 0, BaseSounds.primary_swing_0, 0, 0.31f, 0.25f),
                new MeleeAttackData(ConstructMeleeAttackAnimStateName(5), ConstructMeleeAttackAnimName(5), 0, BaseSounds.primary_swing_0, 1, 0.28f, 0.25f, false),
                new MeleeAttackData(ConstructMeleeAttackAnimStateName(6), ConstructMeleeAttackAnimName(8), 0, BaseSounds.primary_swing_1, 2, 0.28f, 0.25f, false)
            };
        }

        protected override void LockHipPosition() {
            m_characterModelSwap.SetLockHipPosition(true, new Vector3(0f, 0f, 0f));
        }
    }
}
