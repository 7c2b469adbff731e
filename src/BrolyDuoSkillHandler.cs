/*
 * Supplies Broly's request voice to the shared DuoSkillHandler; all other duo-skill behaviour is
 * inherited.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.UI;
using UnityEngine;


namespace NS_Broly {
    public class BrolyDuoSkillHandler : NS_KingModUtilities.DuoSkillHandler {

        protected override uint GetRequestSoundID() {
            return BrolySounds.brl_request_voice;
        }

        
        
    }
}
