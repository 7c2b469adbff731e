/*
 * Registers Broly with the shared character framework. The constructor loads assets and stops
 * early if the model prefab cannot be found. Otherwise it records name data, registers the
 * character with its model swap type, builds projectiles and hooks transformation setup. The other
 * overrides supply Broly's skins, components, hurtboxes, AI drivers, skills, stats, passive text
 * and voice lines. The cached character name links the constructor to the later hooks, which use
 * it to act only for Broly. A CharacterDirection.Start hook replaces the original Start with an
 * UpdateAuthority call for bodies built from Broly's prefab.
 */
using BepInEx;
using BepInEx.Configuration;

using NS_KingModUtilities;

using EntityStates;
using EntityStates.Toolbot;


using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Audio;
using RoR2.CharacterAI;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.UI;

using System;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using RoR2.Networking;
using EntityStates.BeetleQueenMonster;

namespace NS_Broly {
    public class BrolyCharacterRegistration : CharacterRegistrationBase {
        /// <summary>
        /// Key for CharacterModDataManager lookups, and the value the transformation delegate's
        /// characterName argument is compared with.
        /// </summary>
        public static string CharacterName = "Broly";
        /// <summary>
        /// Asset name loaded from the bundle here, in the model swap and for the menu display.
        /// </summary>
        public static string CharacterAssetPrefabName = "broly_obj";
        /// <summary>
        /// Passed to AddCharacterNameData; the direction hook compares each master's body prefab
        /// name with the CharacterPrefabName stored in that data.
        /// </summary>
        public static string CharacterPrefabName = "BrolyBody";

        public BrolyCharacterRegistration() {
            MainPlugin.DebugLog("BrolyCharacterRegistration Constructed!");

            // Populate Assets
            BrolyAssets.PopulateAssets();

            // Fail-safe if somehow the capital B assets keep failing on me
            GameObject brolyPrefab = BrolyAssets.broly_obj;
            // Falls back only when the bundle itself loaded; with no bundle the prefab stays null
            // and the next check stops registration.
            if (brolyPrefab == null && BrolyAssets.LocalAssetBundle != null) {
                brolyPrefab = BrolyAssets.LocalAssetBundle.LoadAsset<GameObject>(CharacterAssetPrefabName);
            }

            // Returning here leaves the character unregistered: no name data, projectiles or
            // transformation delegate are set up, and m_cachedCharacterName stays unset.
            if (brolyPrefab == null) {
                MainPlugin.DebugLog("PlayableBroly: broly_assetbundle / broly_obj missing. Skipping character registration.");
                return;
            }

            // Register Character
            CharacterModDataManager.AddCharacterNameData(CharacterName, CharacterAssetPrefabName, CharacterPrefabName);
            // Cached for the delegate hook, which compares against it, and for the direction hook,
            // which fetches Broly's data with it.
            m_cachedCharacterName = CharacterName;
            // Relies on PopulateAssets above having set BrolyIcon.
            Texture characterIcon = BrolyAssets.BrolyIcon.texture;
            RegisterCharacter(CharacterName, typeof(BrolyCharacterModelSwap), characterIcon, brolyPrefab);

            SetupProjectiles();

            // Delegate set up
            TransformationBank.SetupDefaultRuntimeTransformationIndexes_Delegate += SetupDefaultRuntimeTransformationIndexes_Hook;
            // GetCharacterNameData returns by reference here, so the indexes go into the stored
            // data rather than a copy; that data must already exist from AddCharacterNameData
            // above.
            SetupValidTransformationIndexes(ref CharacterModDataManager.GetCharacterNameData(m_cachedCharacterName));
        }

        /// <summary>
        /// One skin only, which matches m_skinCount = 1 in BrolyCharacterModelSwap.
        /// </summary>
        protected override CharacterSkinCatalog.CharacterSkinDefinition[] GetSkinDefinitions() {
            return new CharacterSkinCatalog.CharacterSkinDefinition[]
	    {
	        new CharacterSkinCatalog.CharacterSkinDefinition("Default", CustomColors.LegendaryGreen),
	    };
        }
       
        /// <summary>
        /// Base components are added first. BrolyTransformationData goes on both the playable and
        /// display bodies, while the transformation handler, duo-skill handler and Powered Shell
        /// passive go only on the playable body.
        /// </summary>
        protected override void RegisterComponents(GameObject mainBody, GameObject displayBody, CharacterModData cmd) {
            base.RegisterComponents(mainBody, displayBody, cmd);

            // Broly specific
            mainBody.AddComponent<BrolyTransformationData>();
            displayBody.AddComponent<BrolyTransformationData>();
            mainBody.AddComponent<BrolyTransformationHandler>();
            mainBody.AddComponent<BrolyDuoSkillHandler>();
            mainBody.AddComponent<PoweredShellPassive>();
        }

        protected override void RegisterKiHandler(GameObject mainBody) {
            // Add KiHandler
            mainBody.AddComponent<BrolyKiHandler>();
        }

        /// <summary>
        /// Starts on the base form: returns the Animator on the BrolyModel child, not the one on
        /// the LSSJ model.
        /// </summary>
        protected override Animator GetStartingModelAnimator(ref GameObject characterPrefab) {
            return MainPlugin.FindTransformRecursive(characterPrefab.transform, "BrolyModel").GetComponent<Animator>();
        }

        /// <summary>
        /// Uses BrolyModel only when it has a direct child named Skin_0; a null root returns null,
        /// and any other layout falls back to the base search.
        /// </summary>
        protected override Transform FindPrimarySkinHost(Transform modelRoot) {
            if (modelRoot == null) {
                return null;
            }

            Transform mmdBrolyModel = MainPlugin.FindTransformRecursive(modelRoot, "BrolyModel");
            if (mmdBrolyModel != null && mmdBrolyModel.Find("Skin_0") != null) {
                return mmdBrolyModel;
            }

            return base.FindPrimarySkinHost(modelRoot);
        }

        protected override void SetupHurtboxes(Transform bodyRoot, Transform visualRoot, HealthComponent healthComponent) {
            MainPlugin.DebugLog("SetupHurtboxes() for Broly!");

            // Both form roots are handed to BindHurtBoxes so hurtboxes cover the base and LSSJ
            // models.
            Transform brolyModel = MainPlugin.FindTransformRecursive(visualRoot, "BrolyModel");            
            Transform brolyModelLSSJ = MainPlugin.FindTransformRecursive(visualRoot, "BrolyModel_LSSJ");

            BindHurtBoxes(bodyRoot, healthComponent, brolyModel, brolyModelLSSJ);
        }
        
        protected override void SetupAIDrivers(ref GameObject characterMasterGO) {
            // Broly's drivers are created after the base drivers.
            base.SetupAIDrivers(ref characterMasterGO);

            // Eraser shot AI
            ModAISkillDriver eraserShotAISkillDriver = CreateRangedAISkillDriver(ref characterMasterGO, SkillSlot.Secondary, EraserShotVolleySkill.SkillName);
            // The eraser shot volley is chosen only when the target is at least 10 units away.
            eraserShotAISkillDriver.minDistance = 10;
            
            // Secondary Attacks
            ModAISkillDriver brolySecondarySmashAISkillDriver = CreateMeleeAISkillDriver(ref characterMasterGO, SkillSlot.Secondary, BloodySmash_GrabStart.SkillName);
            // With Abstain the driver does not press the skill button; the strike and gigantic
            // charge drivers below use the same setting.
            brolySecondarySmashAISkillDriver.buttonPressType = AISkillDriver.ButtonPressType.Abstain;
            
            ModAISkillDriver giganticStrikeAISkillDriver = CreateMeleeAISkillDriver(ref characterMasterGO, SkillSlot.Secondary, GiganticStrike_GrabStart.SkillName);
            giganticStrikeAISkillDriver.buttonPressType = AISkillDriver.ButtonPressType.Abstain;

            // Utility AI
            CreateKiChargeAISkillDriver(ref characterMasterGO, SkillSlot.Utility, BrolyKichargeSkill.SkillName);
            ModAISkillDriver giganticChargeSkillAISkillDriver = CreateMeleeAISkillDriver(ref characterMasterGO, SkillSlot.Utility, GiganticChargeSkill.SkillName);
            giganticChargeSkillAISkillDriver.buttonPressType = AISkillDriver.ButtonPressType.Abstain;
            // Range window of 6 to 22 units; outside it this driver is not chosen.
            giganticChargeSkillAISkillDriver.minDistance = 6;
            giganticChargeSkillAISkillDriver.maxDistance = 22;
            
            // Special AI
            ModAISkillDriver giganticMeteorAISkillDriver = CreateRangedAISkillDriver(ref characterMasterGO, SkillSlot.Special, GiganticMeteorSkill.SkillName);
            giganticMeteorAISkillDriver.maxDistance = 60;
            // Both special drivers reach 60 units and strafe around the move target.
            giganticMeteorAISkillDriver.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            
            ModAISkillDriver eraserCannonAISkillDriver = CreateRangedAISkillDriver(ref characterMasterGO, SkillSlot.Special, EraserCannonSkill.SkillName);
            eraserCannonAISkillDriver.maxDistance = 60;
            eraserCannonAISkillDriver.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            
        }

        // Skill registration
        protected override void RegisterSkills(GameObject characterPrefab, SkillLocator locator) {
            base.RegisterSkills(characterPrefab, locator);

            // The four standard skill families come from the SkillLocator; ultimates come from
            // CharacterModSkillsHandler further down, which must be on the prefab.
            SkillFamily primaryFamily = locator.primary.skillFamily;
            SkillFamily secondaryFamily = locator.secondary.skillFamily;
            SkillFamily utilityFamily = locator.utility.skillFamily;
            SkillFamily specialFamily = locator.special.skillFamily;

            // Primary
            Register_Skill<BrolyMeleeStrikeSkill>(primaryFamily, typeof(BrolyMeleeStrikeSkill), BrolyMeleeStrikeSkill.SkillName, BrolyMeleeStrikeSkill.GetSkillDescription(), BaseAssets.MeleeStrikeSkillIcon);

            // Secondary
            Register_Skill<BloodySmash_GrabStart>(secondaryFamily, typeof(BloodySmash_GrabStart), BloodySmash_GrabStart.SkillName, BloodySmash_GrabStart.GetSkillDescription(), BaseAssets.MeleeSkillIcon, false, BloodySmash_GrabStart.BaseKiCost, 0f, 1, BloodySmash_GrabStart.SkillCooldown);
            Register_Skill<GiganticStrike_GrabStart>(secondaryFamily, typeof(GiganticStrike_GrabStart), GiganticStrike_GrabStart.SkillName, GiganticStrike_GrabStart.GetSkillDescription(), BaseAssets.MeleeSkillIcon, false, GiganticStrike_GrabStart.BaseKiCost, 0f, 1, GiganticStrike_GrabStart.SkillCooldown);
            
            Register_Skill<EraserShotVolleySkill>(secondaryFamily, typeof(EraserShotVolleySkill), EraserShotVolleySkill.SkillName, EraserShotVolleySkill.GetSkillDescription(), BaseAssets.EnergySkillIcon, false, EraserShotVolleySkill.BaseKiCost, 0f, 1, EraserShotVolleySkill.SkillCooldown);

            // Utility
            Register_Skill<GiganticChargeSkill>(utilityFamily, typeof(GiganticChargeSkill), GiganticChargeSkill.SkillName, GiganticChargeSkill.GetSkillDescription(), BaseAssets.MeleeSkillIcon, false, GiganticChargeSkill.BaseKiCost, 0f, 1, GiganticChargeSkill.SkillCooldown);
            // Ki charge costs nothing: both cost arguments are zero.
            Register_Skill<BrolyKichargeSkill>(utilityFamily, typeof(BrolyKichargeSkill), BrolyKichargeSkill.SkillName, BrolyKichargeSkill.GetSkillDescription(), BaseAssets.KiChargeSkillIcon, false, 0, 0f, 1, BrolyKichargeSkill.SkillCooldown);
            // Energy shield passes its KiPercentCost in the second cost slot instead of a flat
            // cost, and a fixed cooldown of 8f instead of a SkillCooldown constant.
            Register_Skill<EnergyShieldSkill>(utilityFamily, typeof(EnergyShieldSkill), EnergyShieldSkill.SkillName, EnergyShieldSkill.GetSkillDescription(), BaseAssets.UtilitySkillIcon, false, 0f, EnergyShieldSkill.KiPercentCost, 1, 8f);
            
            // Special
            Register_Skill<EraserCannonSkill>(specialFamily, typeof(EraserCannonSkill), EraserCannonSkill.SkillName, EraserCannonSkill.GetSkillDescription(), BaseAssets.EnergySkillIcon, true, EraserCannonSkill.BaseKiCost, 0f, 1, EraserCannonSkill.SkillCooldown);
            Register_Skill<GiganticMeteorSkill>(specialFamily, typeof(GiganticMeteorSkill), GiganticMeteorSkill.SkillName, GiganticMeteorSkill.GetSkillDescription(), BaseAssets.EnergySkillIcon, true, GiganticMeteorSkill.BaseKiCost, 0f, 1, GiganticMeteorSkill.SkillCooldown);
            
            // Ultimates
            CharacterModSkillsHandler skillsHandler = characterPrefab.GetComponent<CharacterModSkillsHandler>();
            Register_Skill<GiganticClusterSkill>(skillsHandler.ultimate.skillFamily, typeof(GiganticClusterSkill), GiganticClusterSkill.SkillName, GiganticClusterSkill.GetSkillDescription(), BaseAssets.EnergySkillIcon, true, GiganticClusterSkill.BaseKiCost, 0f, 1, GiganticClusterSkill.SkillCooldown);
            Register_Skill<ExplosiveWaveSkill>(skillsHandler.ultimate.skillFamily, typeof(ExplosiveWaveSkill), ExplosiveWaveSkill.SkillName, ExplosiveWaveSkill.GetSkillDescription(), BaseAssets.EnergySkillIcon, true, ExplosiveWaveSkill.BaseKiCost, 0f, 1, ExplosiveWaveSkill.SkillCooldown);
            Register_Skill<OmegaBlasterSkill>(skillsHandler.ultimate.skillFamily, typeof(OmegaBlasterSkill), OmegaBlasterSkill.SkillName, OmegaBlasterSkill.GetSkillDescription(), BaseAssets.EnergySkillIcon, true, OmegaBlasterSkill.BaseKiCost, 0f, 1, OmegaBlasterSkill.SkillCooldown);
            Register_Skill<DoubleEraserCannonSkill>(skillsHandler.ultimate.skillFamily, typeof(DoubleEraserCannonSkill), DoubleEraserCannonSkill.SkillName, DoubleEraserCannonSkill.GetSkillDescription(), BaseAssets.EnergySkillIcon, true, DoubleEraserCannonSkill.BaseKiCost, 0f, 1, DoubleEraserCannonSkill.SkillCooldown);
        }

        protected override void OnCharacterDeath(GameObject characterGO) {
            MainPlugin.PlayVoiceSoundEvent(characterGO, BrolySounds.brl_death_voices);
        }

        protected override void OnCharacterReadyUp(GameObject sourceGo) {
            MainPlugin.PlayVoiceSoundEvent(sourceGo, BrolySounds.brl_readyup_voice);
        }

        /// <summary>
        /// Called from the constructor right after RegisterCharacter.
        /// </summary>
        protected override void SetupProjectiles() {
            EraserShotVolleySkill.SetupProjectiles();
            GiganticMeteorSkill.SetupProjectiles();
            
            EraserCannonSkill.SetupProjectiles();
            GiganticClusterSkill.SetupProjectiles();
            OmegaBlasterSkill.SetupProjectiles();
        }

        protected override void RegisterOtherStates() {
            // These states are not passed to Register_Skill above, so they are registered here
            // instead.
            base.RegisterOtherStates();

            MainPlugin.RegisterEntityStateUnique<GiganticMeteorChargeSkill>();
            MainPlugin.RegisterEntityStateUnique<EraserCannonFireSkill>();
            MainPlugin.RegisterEntityStateUnique<BloodySmash_GrabSlam>();
            MainPlugin.RegisterEntityStateUnique<BloodySmash_Attack>();
            MainPlugin.RegisterEntityStateUnique<GiganticStrike_Throw>();
            MainPlugin.RegisterEntityStateUnique<LegendarySuperSaiyanTransformationCutsceneState>();
        }

        protected override void RegisterPassiveSkillInfo(SkillLocator locator) {
            // Overflow is coloured LegendaryGreen, the same colour as the skin and the Ki bar
            // overflow, and Powered Shell uses a fixed blue hex.
            locator.passiveSkill.skillDescriptionToken = CreateBasePassiveDescription() + "\nBroly's Ki can " + MainPlugin.ColorText("Overflow", MainPlugin.ColorToHex(CustomColors.LegendaryGreen)) + " generating a " + MainPlugin.ColorText("Powered Shell", "#097CFF") + " that grants projectile immunity and reduces incoming damage!";
            locator.passiveSkill.skillNameToken = "Legendary Saiyan Blood";
            locator.passiveSkill.icon = BaseAssets.TransformationSkillIcon;
        }

        /// <summary>
        /// Runs for any character that fires the delegate; only Broly's name adds indexes. The five
        /// defaults go in this order and include Kaioken None, while Legendary Super Saiyan 3 is
        /// valid but not a default.
        /// </summary>
        private void SetupDefaultRuntimeTransformationIndexes_Hook(string characterName) {
            if (m_cachedCharacterName == characterName) {
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex("Base Form"));
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex("Super Saiyan A Type"));
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex("Super Saiyan C Type"));
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex("Legendary Super Saiyan"));
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex("Kaioken None"));
            }
        }

        protected override void SetupValidTransformationIndexes(ref CharacterModData cmd) {
            // Four valid main transformations; Base Form and Kaioken None from the defaults are
            // not in this list.
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Super Saiyan A Type"));
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Super Saiyan C Type"));
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Legendary Super Saiyan"));
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Legendary Super Saiyan 3"));
        }

        protected override void RegisterStats(CharacterBody characterBody) {
            characterBody.baseJumpPower = 20;
            // Two jumps, so Broly can double jump, each with power 20.
            characterBody.baseJumpCount = 2;
            
            // Base Tankiness
            characterBody.baseMaxHealth = 240; // Health
            // RoR2 adds the level value for each level above 1: at level 3 health is 240 + 2 × 28
            // = 296 and damage 13 + 2 × 2 = 17, before items.
            characterBody.levelMaxHealth = 28; // Level health
            characterBody.baseRegen = 2;
            characterBody.levelRegen = 0.22f;
            characterBody.baseArmor = 16;

            // Damage
            characterBody.baseDamage = 13;
            characterBody.levelDamage = 2;

            // Base Speed
            characterBody.baseMoveSpeed = 9; // 8 + 1

        }

        protected override void CallSpawnCharacterMenuDisplay() {
            // With no bundle no menu display is spawned; otherwise the prefab is placed at (10,
            // 1.2, 0).
            if (BrolyAssets.LocalAssetBundle == null) {
                return;
            }
            
            CharacterRegistrationBase.SpawnCharacterMenuDisplay(BrolyAssets.LocalAssetBundle.LoadAsset<GameObject>(CharacterAssetPrefabName), new Vector3(10f, 1.2f, 0f));
        }
        
        protected override string CreateOutroText() {
            return "KAAAAAAKAAAAAAROOOOOOOOOT!";
        }
      
        protected override void SetupHooks() { 
            base.SetupHooks();

            // Other Hooks
            On.RoR2.CharacterDirection.Start += CharacterDirection_Start_Hook;
        }

        private void CharacterDirection_Start_Hook(On.RoR2.CharacterDirection.orig_Start orig, CharacterDirection self) {
            // Looked up on every Start call to get the prefab name stored at registration.
            CharacterModData cmd = CharacterModDataManager.GetCharacterNameData(m_cachedCharacterName);

            CharacterBody charBody = self.GetComponent<CharacterBody>();
            // Directions with no CharacterBody or no master, such as non-character objects, keep the
            // default behaviour.
            if (!charBody || !charBody.master) {
                orig.Invoke(self);
                return;
            }
            
            // Bodies spawned from any other prefab run the normal Start.
            if (charBody.master.bodyPrefab.name != cmd.CharacterPrefabName) {
                orig.Invoke(self);
                return;
            }

            // For Broly the original Start is skipped entirely and only the private
            // UpdateAuthority method is invoked by reflection, so nothing else the original Start
            // does runs.
            Reflection.InvokeMethod(self, "UpdateAuthority");
        }

    }
}
