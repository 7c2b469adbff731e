/*
 * Maps transformation skill IDs to the names of the ultimate skills registered in
 * BrolyCharacterRegistration.
 */
using System;
using NS_KingModUtilities;
using UnityEngine;
using R2API;
using R2API.Networking.Interfaces;
using R2API.Networking;
using UnityEngine.Networking;
using RoR2;
using RoR2.UI;
using RoR2.Skills;

namespace NS_Broly {
    public class BrolyTransformationData : CharacterTransformationData {
        public override string GetTransformationSkillName(string transformationSkillNameID) {
            switch (transformationSkillNameID) {
                // Any ID without a case, null included, falls to default and returns the literal
                // "None".
                default:
                    return "None";
                // Each listed ID returns the SkillName of one ultimate.
                case "TSuperSaiyanAType":
                    return GiganticClusterSkill.SkillName;
                case "TSuperSaiyanCType":
                    return ExplosiveWaveSkill.SkillName;
                case "TLegendarySuperSaiyan":
                    return OmegaBlasterSkill.SkillName;
                case "TLegendarySuperSaiyan3":
                    return DoubleEraserCannonSkill.SkillName;
            }
        }
    }
}
