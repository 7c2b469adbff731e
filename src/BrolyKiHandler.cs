/*
 * Extends the shared Ki handler for Broly: the Ki cap is twice max Ki, and each hit taken with
 * positive, non-rejected damage refills Ki. Only the owning client or a server doppelganger
 * watches for hits. The server registers as a HealthComponent take-damage receiver, and other
 * authorities listen to client damage notifications filtered to their own body. Flags record which
 * route was set up, so OnDestroy undoes exactly that route.
 */
using NS_KingModUtilities;

using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;


namespace NS_Broly {
    public class BrolyKiHandler : NS_KingModUtilities.KiHandler, IOnTakeDamageServerReceiver {
        private bool m_takeDamageReceiverRegistered;
        private bool m_listeningForClientDamage;
        
        /// <summary>
        /// Passed to RefillKi on each qualifying hit.
        /// </summary>
        private float m_percentKiToGainOnDamageTaken = 2f;

        public override Color GetKiBarOverflowColour() {
            return CustomColors.LegendaryGreen;
        }

        public override void Init() {
            RegisterDamageTakenHook();
            base.Init();
        }

        protected override void OnMaxKiSet() {
            base.OnMaxKiSet();

            // Example: a max Ki of 100 gives a cap of 200, leaving room for Ki above the bar's
            // maximum.
            SetKiCap(GetMaxKi() * 2);
        }

        private void RegisterDamageTakenHook() {
            // Other copies of the body never subscribe, so they never gain Ki from damage.
            if (!IsAuthority() && !IsServerDoppelganger()) {
                return;
            }

            CharacterBody brolyCharacterBody = GetCharacterBody();
            if (brolyCharacterBody == null || brolyCharacterBody.healthComponent == null) {
                return;
            }

            // On the server the receiver route is used and the method returns, so this call does
            // not also subscribe to client notifications.
            if (NetworkServer.active && !m_takeDamageReceiverRegistered) {
                brolyCharacterBody.healthComponent.AddOnTakeDamageServerReceiver(this);
                m_takeDamageReceiverRegistered = true;
                return;
            }

            if (m_listeningForClientDamage) {
                return;
            }

            GlobalEventManager.onClientDamageNotified += OnClientDamageNotified;
            m_listeningForClientDamage = true;
        }
        
        // Server receiver
        public void OnTakeDamageServer(DamageReport damageReport) {
            if (damageReport == null || damageReport.damageDealt <= 0f) {
                return;
            }

            // Rejected damage gives no Ki.
            if (damageReport.damageInfo != null && damageReport.damageInfo.rejected) {
                return;
            }

            GainKiFromDamageTaken();
        }

        // Client receiver
        private void OnClientDamageNotified(DamageDealtMessage damageDealtMessage) {
            if (damageDealtMessage == null || damageDealtMessage.victim == null || damageDealtMessage.damage <= 0f) {
                return;
            }

            CharacterBody brolyCharacterBody = GetCharacterBody();
            // Client notifications arrive for every victim, so only hits on this body count.
            if (brolyCharacterBody == null || damageDealtMessage.victim != brolyCharacterBody.gameObject) {
                return;
            }

            GainKiFromDamageTaken();
        }

        private void GainKiFromDamageTaken() {
            RefillKi(m_percentKiToGainOnDamageTaken);
        }

        private void OnDestroy() {
            if (m_listeningForClientDamage) {
                GlobalEventManager.onClientDamageNotified -= OnClientDamageNotified;
                m_listeningForClientDamage = false;
            }

            if (!m_takeDamageReceiverRegistered) {
                return;
            }

            CharacterBody brolyCharacterBody = GetCharacterBody();
            if (brolyCharacterBody != null && brolyCharacterBody.healthComponent != null) {
                brolyCharacterBody.healthComponent.RemoveOnTakeDamageServerReceiver(this);
            }

            m_takeDamageReceiverRegistered = false;
        }

    }
}
