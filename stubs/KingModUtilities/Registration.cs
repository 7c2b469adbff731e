// Helper framework stand-in (NS_KingModUtilities): the characters' data and skin catalog, and character registration:
// the body, its model, hurt boxes, stats, skills, passive, AI drivers, survivor entry, menu display and the game hooks.
// Written from the mod's calls and comments.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;

namespace NS_KingModUtilities
{
    public class CharacterModData
    {
        public string CharacterName;
        public string CharacterAssetPrefabName;
        public string CharacterPrefabName;
        public List<int> ValidMainTransformationsIndexes = new List<int>();
        public GameObject BodyPrefab;
        public GameObject DisplayPrefab;
        public GameObject MasterPrefab;
        public SurvivorDef SurvivorDef;
    }

    public static class CharacterModDataManager
    {
        private static CharacterModData[] s_datas = new CharacterModData[0];

        public static void AddCharacterNameData(string characterName, string assetPrefabName, string prefabName)
        {
            Array.Resize(ref s_datas, s_datas.Length + 1);
            s_datas[s_datas.Length - 1] = new CharacterModData { CharacterName = characterName, CharacterAssetPrefabName = assetPrefabName, CharacterPrefabName = prefabName };
        }

        public static ref CharacterModData GetCharacterNameData(string characterName)
        {
            for (int i = 0; i < s_datas.Length; i++)
                if (s_datas[i].CharacterName == characterName)
                    return ref s_datas[i];
            throw new KeyNotFoundException($"no character named {characterName}");
        }

        public static CharacterModData FindByBodyPrefabName(string bodyPrefabName) => s_datas.FirstOrDefault(d => d.CharacterPrefabName == bodyPrefabName);
        public static CharacterModData FindByAssetPrefabName(string assetPrefabName) => s_datas.FirstOrDefault(d => d.CharacterAssetPrefabName == assetPrefabName);
    }

    public static class CharacterSkinCatalog
    {
        public class CharacterSkinDefinition
        {
            public readonly string name;
            public readonly Color color;
            public CharacterSkinDefinition(string name, Color color)
            {
                this.name = name;
                this.color = color;
            }
        }

        public static void Register(string characterName, CharacterSkinDefinition[] skins)
        {
            Debug.Log($"skins {characterName}: {string.Join(", ", skins.Select(s => $"{s.name} {MainPlugin.ColorToHex(s.color)}"))}");
        }
    }

    public class ModAISkillDriver : AISkillDriver { }

    /// <summary>A character mod's registration: the derived class fills in the character's parts, this builds it into the game.</summary>
    public abstract class CharacterRegistrationBase
    {
        protected string m_cachedCharacterName;

        protected abstract CharacterSkinCatalog.CharacterSkinDefinition[] GetSkinDefinitions();
        protected abstract void RegisterKiHandler(GameObject mainBody);
        protected abstract Animator GetStartingModelAnimator(ref GameObject characterPrefab);
        protected abstract void SetupHurtboxes(Transform bodyRoot, Transform visualRoot, HealthComponent healthComponent);
        protected abstract void OnCharacterDeath(GameObject characterGO);
        protected abstract void OnCharacterReadyUp(GameObject sourceGo);
        protected abstract void SetupProjectiles();
        protected abstract void RegisterPassiveSkillInfo(SkillLocator locator);
        protected abstract void SetupValidTransformationIndexes(ref CharacterModData cmd);
        protected abstract void RegisterStats(CharacterBody characterBody);
        protected abstract void CallSpawnCharacterMenuDisplay();
        protected abstract string CreateOutroText();

        /// <summary>Builds the body from the game's usual one, with the character's model under its ModelBase, then its
        /// parts, skills, master and AI, survivor entry and hooks.</summary>
        protected void RegisterCharacter(string characterName, Type modelSwapType, Texture icon, GameObject assetPrefab)
        {
            CharacterModData characterData = CharacterModDataManager.GetCharacterNameData(characterName);
            GameObject body = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), characterData.CharacterPrefabName);
            CharacterBody characterBody = body.GetComponent<CharacterBody>();
            characterBody.baseNameToken = characterName;
            characterBody.portraitIcon = icon;
            RegisterStats(characterBody);
            characterBody.RecalculateStats();
            MainPlugin.DebugLog($"{characterName} stats: max health {characterBody.baseMaxHealth:0.##} +{characterBody.levelMaxHealth:0.##} a level, regen {characterBody.baseRegen:0.##} +{characterBody.levelRegen:0.##}, " +
                $"armor {characterBody.baseArmor:0.##}, damage {characterBody.baseDamage:0.##} +{characterBody.levelDamage:0.##} a level, speed {characterBody.baseMoveSpeed:0.##}, jump power {characterBody.baseJumpPower:0.##}, {characterBody.baseJumpCount} jumps");

            ModelLocator locator = body.GetComponent<ModelLocator>();
            UnityEngine.Object.Destroy(locator.modelTransform.gameObject);
            GameObject model = PrefabAPI.InstantiateClone(assetPrefab, assetPrefab.name);
            model.transform.SetParent(locator.modelBaseTransform, false);
            locator.modelTransform = model.transform;
            Transform skinHost = FindPrimarySkinHost(model.transform);
            Animator animator = GetStartingModelAnimator(ref body);
            body.GetComponent<CharacterDirection>().modelAnimator = animator;
            SetupHurtboxes(body.transform, model.transform, body.GetComponent<HealthComponent>());
            MainPlugin.DebugLog($"{characterName} model {model.name}: skin host {skinHost?.name}, animator {animator?.name}");

            body.AddComponent(modelSwapType);
            RegisterKiHandler(body);
            GameObject display = GameObject.CreatePrefab(characterName + "Display");
            display.AddComponent(modelSwapType);
            RegisterComponents(body, display, characterData);

            SkillLocator skillLocator = body.GetComponent<SkillLocator>();
            RegisterSkills(body, skillLocator);
            RegisterPassiveSkillInfo(skillLocator);
            skillLocator.passiveSkill.enabled = true;
            MainPlugin.DebugLog($"passive {skillLocator.passiveSkill.skillNameToken}: {skillLocator.passiveSkill.skillDescriptionToken}");
            RegisterOtherStates();

            GameObject master = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), characterName + "MonsterMaster");
            master.GetComponent<CharacterMaster>().bodyPrefab = body;
            SetupAIDrivers(ref master);
            foreach (AISkillDriver driver in master.GetComponents<AISkillDriver>())
                MainPlugin.DebugLog($"AI driver {driver.customName} ({driver.skillSlot}): {driver.minDistance:0.#} to {driver.maxDistance:0.#}, {driver.buttonPressType}, {driver.movementType}");

            CharacterSkinCatalog.Register(characterName, GetSkinDefinitions());
            characterData.BodyPrefab = body;
            characterData.DisplayPrefab = display;
            characterData.MasterPrefab = master;
            characterData.SurvivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            characterData.SurvivorDef.bodyPrefab = body;
            characterData.SurvivorDef.displayPrefab = display;
            characterData.SurvivorDef.displayNameToken = characterName;
            characterData.SurvivorDef.outroFlavorToken = CreateOutroText();
            MainPlugin.DebugLog($"{characterName} outro: {characterData.SurvivorDef.outroFlavorToken}");
            ContentAddition.AddBody(body);
            ContentAddition.AddMaster(master);
            ContentAddition.AddSurvivorDef(characterData.SurvivorDef);
            SetupHooks();
            MainPlugin.DebugLog($"{characterName} registered");
        }

        /// <summary>The framework's parts of every character body: networked calls, bonus stats and the ultimate slot.</summary>
        protected virtual void RegisterComponents(GameObject mainBody, GameObject displayBody, CharacterModData cmd)
        {
            mainBody.AddComponent<NetworkHandler>();
            mainBody.AddComponent<BonusStatHandler>();
            CharacterModSkillsHandler skillsHandler = mainBody.AddComponent<CharacterModSkillsHandler>();
            skillsHandler.ultimate = mainBody.AddComponent<GenericSkill>();
            skillsHandler.ultimate.skillName = "Ultimate";
        }

        /// <summary>The first transform that holds a skin (a child named Skin_0).</summary>
        protected virtual Transform FindPrimarySkinHost(Transform modelRoot) =>
            modelRoot?.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.Find("Skin_0") != null) ?? modelRoot;

        /// <summary>Each model gets a hurt box; all belong to one group on the body.</summary>
        protected void BindHurtBoxes(Transform bodyRoot, HealthComponent healthComponent, params Transform[] models)
        {
            HurtBoxGroup group = bodyRoot.GetComponentInChildren<HurtBoxGroup>(true) ?? bodyRoot.gameObject.AddComponent<HurtBoxGroup>();
            var boxes = new List<HurtBox>();
            foreach (Transform model in models.Where(m => m != null))
            {
                GameObject hurtBoxObject = GameObject.CreatePrefab(model.name + "HurtBox");
                hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;
                hurtBoxObject.transform.SetParent(model, false);
                CapsuleCollider capsule = hurtBoxObject.AddComponent<CapsuleCollider>();
                capsule.radius = 1f;
                capsule.height = 3f;
                capsule.center = Vector3.up * 1.5f;
                HurtBox box = hurtBoxObject.AddComponent<HurtBox>();
                box.healthComponent = healthComponent;
                box.hurtBoxGroup = group;
                boxes.Add(box);
            }
            group.hurtBoxes = boxes.ToArray();
            group.mainHurtBox = boxes.FirstOrDefault();
            MainPlugin.DebugLog($"hurt boxes bound: {string.Join(", ", boxes.Select(b => b.name))}");
        }

        protected virtual void SetupAIDrivers(ref GameObject characterMasterGO)
        {
            foreach (AISkillDriver driver in characterMasterGO.GetComponents<AISkillDriver>())
                UnityEngine.Object.Destroy(driver);
        }

        private static ModAISkillDriver CreateAISkillDriver(GameObject masterGO, SkillSlot slot, string skillName, float minDistance, float maxDistance, AISkillDriver.MovementType movement)
        {
            ModAISkillDriver driver = masterGO.AddComponent<ModAISkillDriver>();
            driver.customName = skillName;
            driver.skillSlot = slot;
            driver.requiredSkill = masterGO.GetComponent<CharacterMaster>().bodyPrefab.GetComponent<SkillLocator>().GetSkill(slot).skillFamily.FindSkillDef(skillName);
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.movementType = movement;
            driver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            return driver;
        }

        protected ModAISkillDriver CreateRangedAISkillDriver(ref GameObject masterGO, SkillSlot slot, string skillName) =>
            CreateAISkillDriver(masterGO, slot, skillName, 0f, 40f, AISkillDriver.MovementType.StrafeMovetarget);

        protected ModAISkillDriver CreateMeleeAISkillDriver(ref GameObject masterGO, SkillSlot slot, string skillName) =>
            CreateAISkillDriver(masterGO, slot, skillName, 0f, 6f, AISkillDriver.MovementType.ChaseMoveTarget);

        /// <summary>Charges ki standing still, out of melee reach.</summary>
        protected ModAISkillDriver CreateKiChargeAISkillDriver(ref GameObject masterGO, SkillSlot slot, string skillName) =>
            CreateAISkillDriver(masterGO, slot, skillName, 10f, float.PositiveInfinity, AISkillDriver.MovementType.Stop);

        /// <summary>Every slot, the ultimate too, gets a family of its own.</summary>
        protected virtual void RegisterSkills(GameObject characterPrefab, SkillLocator locator)
        {
            foreach (GenericSkill slot in characterPrefab.GetComponents<GenericSkill>())
            {
                slot.skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
                slot.skillFamily.name = m_cachedCharacterName + slot.skillName + "Family";
            }
        }

        protected void Register_Skill<T>(SkillFamily family, Type stateType, string skillName, string description, Sprite icon,
            bool beginSkillCooldownOnSkillEnd = false, float kiCost = 0f, float percentKiCost = 0f, int stock = 1, float cooldown = 0f) where T : EntityState
        {
            KiSkillDef def = ScriptableObject.CreateInstance<KiSkillDef>();
            def.name = def.skillName = def.skillNameToken = skillName;
            def.skillDescriptionToken = description;
            def.icon = icon;
            def.activationState = stateType;
            def.beginSkillCooldownOnSkillEnd = beginSkillCooldownOnSkillEnd;
            def.kiCost = kiCost;
            def.percentKiCost = percentKiCost;
            def.baseMaxStock = stock;
            def.baseRechargeInterval = cooldown;
            family.variants = family.variants.Concat(new[] { new SkillFamily.Variant { skillDef = def } }).ToArray();
            string cost = percentKiCost > 0f ? $"{KingUtil.MultToPercent(percentKiCost):0.#}% of max ki" : $"{kiCost:0.#} ki";
            MainPlugin.DebugLog($"skill {family.name} #{family.variants.Length}: {skillName} ({cost}, cooldown {cooldown:0.#}s): {description}");
        }

        protected virtual void RegisterOtherStates() { }

        protected string CreateBasePassiveDescription() =>
            "Hold " + MainPlugin.ColorText("Ki", "#03bcff") + " to power skills and transformations; it fills as you fight.";

        /// <summary>The menu shows the character's registered display at the position; its model swap plays the entrance.</summary>
        public static void SpawnCharacterMenuDisplay(GameObject assetPrefab, Vector3 position)
        {
            CharacterModData characterData = CharacterModDataManager.FindByAssetPrefabName(assetPrefab.name);
            if (characterData?.DisplayPrefab == null)
                return;
            GameObject display = UnityEngine.Object.Instantiate(characterData.DisplayPrefab, position, Quaternion.identity);
            display.name = characterData.DisplayPrefab.name;
            Debug.Log($"menu display {display.name} at {position}");
        }

        /// <summary>Character select, ready-up, death and the run's end reach the character's overrides.</summary>
        protected virtual void SetupHooks()
        {
            CharacterSelectController.onOpened += CallSpawnCharacterMenuDisplay;
            Run.onPlayerReadied += body =>
            {
                if (IsThisCharacter(body))
                    OnCharacterReadyUp(body);
            };
            GlobalEventManager.onCharacterDeathGlobal += report =>
            {
                if (IsThisCharacter(report.victim?.gameObject))
                    OnCharacterDeath(report.victim.gameObject);
            };
            Run.onRunEnd += report =>
            {
                if (report.survivor?.displayNameToken == m_cachedCharacterName)
                    report.lines.Add(CreateOutroText());
            };
        }

        /// <summary>A spawned body's name ends in "(Clone)", so the body is known by its master's body prefab.</summary>
        private bool IsThisCharacter(GameObject bodyObject) =>
            bodyObject != null && bodyObject.GetComponent<CharacterBody>()?.master?.bodyPrefab?.name == CharacterModDataManager.GetCharacterNameData(m_cachedCharacterName).CharacterPrefabName;
    }
}
