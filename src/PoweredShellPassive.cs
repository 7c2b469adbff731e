using NS_KingModUtilities;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using NS_KingModUtilities.Networking;
using EntityStates;
using RoR2.CharacterAI;
using R2API;
using static R2API.RecalculateStatsAPI;

namespace NS_Broly {
    /// <summary>
    /// Keeps the energy shield buff in step with ki overflow, on the server only.
    /// </summary>
    public class PoweredShellPassive : CharacterModComponent {
        public const string SkillName = "Powered Shell";

        private BrolyKiHandler m_kiHandler;
        private bool m_addedBuff;

        public override void Init() {
            m_kiHandler = GetComponent<BrolyKiHandler>();
            base.Init();
        }

        protected override void InternalUpdate() {
            // Buffs are server authoritative; clients get the buff through replication.
            if (!NetworkServer.active) {
                return;
            }

            CharacterBody body = GetCharacterBody();
            if (body == null || m_kiHandler == null) {
                return;
            }

            // While the skill runs, its timed buff takes over the stack, so the passive no longer owns it.
            if (EntityStateMachine.FindByCustomName(gameObject, "Weapon").state is EnergyShieldSkill) {
                m_addedBuff = false;
            }

            bool shellActive = m_kiHandler.IsKiOverflowing();
            bool hasBuff = body.HasBuff(EnergyShieldBuff.s_buffDef);

            if (shellActive) {
                // The hasBuff checks keep the buff at exactly one stack, so the first-stack and
                // final-stack hooks each fire once per transition.
                if (!hasBuff) {
                    body.AddBuff(EnergyShieldBuff.s_buffDef);
                    m_addedBuff = true;
                }
            } else {
                // Only the stack this passive added goes, so the skill's timed buff runs its time.
                if (hasBuff && m_addedBuff) {
                    body.RemoveBuff(EnergyShieldBuff.s_buffDef);
                }
                m_addedBuff = false;
            }
        }
    }
}
