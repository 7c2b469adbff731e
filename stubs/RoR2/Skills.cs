// Game stand-in (RoR2, RoR2.Skills): skill definitions, families, slots with stock and cooldown, and the locator with
// its passive skill.
using System;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite icon;
        public Type activationState;
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int stockToConsume = 1;
        public bool beginSkillCooldownOnSkillEnd;

        public virtual bool CanExecute(GenericSkill skillSlot) => skillSlot.stock >= stockToConsume;

        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stock -= stockToConsume;
            if (!beginSkillCooldownOnSkillEnd)
                skillSlot.StartCooldown();
        }
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
        }

        public Variant[] variants = new Variant[0];
        public int defaultVariantIndex;
        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[defaultVariantIndex].skillDef : null;

        public SkillDef FindSkillDef(string skillName) => variants.Select(v => v.skillDef).FirstOrDefault(d => d.skillName == skillName);
    }
}

namespace RoR2
{
    /// <summary>A skill slot: the selected variant, its stock and its cooldown.</summary>
    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public SkillFamily skillFamily;
        public SkillDef skillDef { get; private set; }
        public int stock;
        public float cooldownRemaining;
        private EntityState m_runningState;

        private void Awake()
        {
            if (skillDef == null && skillFamily != null)
                SetBaseSkill(skillFamily.defaultSkillDef);
        }

        public void SetBaseSkill(SkillDef def)
        {
            skillDef = def;
            stock = def != null ? def.baseMaxStock : 0;
            cooldownRemaining = 0f;
        }

        public bool IsReady() => skillDef != null && skillDef.CanExecute(this);

        public void StartCooldown() => cooldownRemaining = skillDef.baseRechargeInterval;

        /// <summary>Runs the variant's state on its machine, if the machine lets it interrupt.</summary>
        public bool ExecuteIfReady()
        {
            if (skillDef == null || !IsReady())
                return false;
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            if (machine == null || !machine.CanInterruptState(skillDef.interruptPriority))
                return false;
            var state = (EntityState)Activator.CreateInstance(skillDef.activationState);
            machine.SetInterruptState(state, skillDef.interruptPriority);
            m_runningState = state;
            skillDef.OnExecute(this);
            // Each use prints one event line through Debug.Log; the game itself writes no log line
            // when a skill runs.
            Debug.Log($"skill {name} {skillName}: {skillDef.skillName}");
            return true;
        }

        private void FixedUpdate()
        {
            if (skillDef == null)
                return;
            if (skillDef.beginSkillCooldownOnSkillEnd && m_runningState != null)
            {
                EntityStateMachine machine = m_runningState.outer;
                if (machine == null || machine.state == m_runningState || machine.nextState != null)
                    return;
                m_runningState = null;
                StartCooldown();
            }
            if (stock >= skillDef.baseMaxStock)
                return;
            cooldownRemaining -= Time.fixedDeltaTime;
            if (cooldownRemaining <= 0f)
            {
                stock++;
                cooldownRemaining = stock < skillDef.baseMaxStock ? skillDef.baseRechargeInterval : 0f;
            }
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;

        public GenericSkill GetSkill(SkillSlot slot) =>
            slot == SkillSlot.Primary ? primary : slot == SkillSlot.Secondary ? secondary : slot == SkillSlot.Utility ? utility : slot == SkillSlot.Special ? special : null;
    }
}
