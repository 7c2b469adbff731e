// Game stand-in (EntityStates, RoR2): interrupt priorities, the entity state base with the main, idle and stun states,
// and the state machines that run them.
using System;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    /// <summary>
    /// The game's InterruptPriority also has Stun, Vehicle and Death levels; this stub has only
    /// these five.
    /// </summary>
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Frozen }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>
        /// Always true in this stub, unlike the game, where only the side with network authority
        /// over the object gets true.
        /// </summary>
        public bool isAuthority => true;
        public CharacterBody characterBody => gameObject.GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => gameObject.GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => gameObject.GetComponent<CharacterDirection>();
        public HealthComponent healthComponent => gameObject.GetComponent<HealthComponent>();
        public TeamComponent teamComponent => gameObject.GetComponent<TeamComponent>();
        public InputBankTest inputBank => gameObject.GetComponent<InputBankTest>();
        public SkillLocator skillLocator => gameObject.GetComponent<SkillLocator>();
        public float damageStat => characterBody.damage;
        public float critStat => characterBody.crit;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public bool RollCrit() => Util.CheckRoll(critStat, characterBody.master);
        public Ray GetAimRay() => inputBank.GetAimRay();

        /// <summary>The body faces its aim for the duration.</summary>
        public void StartAimMode(float duration, bool snap = false)
        {
            characterBody.aimTimer = Mathf.Max(characterBody.aimTimer, duration);
            if (snap)
                characterDirection.forward = new Vector3(inputBank.aimDirection.x, 0f, inputBank.aimDirection.z);
        }

        public static void Destroy(UnityEngine.Object obj)
        {
            if (obj is GameObject target && target)
                Debug.Log($"destroyed {target.name}");
            UnityEngine.Object.Destroy(obj);
        }

        public override string ToString() => GetType().Name;
    }

    /// <summary>The body's main state: moves by the input and executes the skills whose keys are down.</summary>
    public class GenericCharacterMain : EntityState
    {
        /// <summary>
        /// Only moves the body and fires skills in this stub; the game's main state also handles
        /// jumping and sprinting.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            InputBankTest input = inputBank;
            if (input == null)
                return;
            if (characterMotor != null)
                characterMotor.moveDirection = input.moveVector;
            if (characterDirection != null && input.moveVector != Vector3.zero)
                characterDirection.moveVector = input.moveVector;
            SkillLocator skills = skillLocator;
            if (skills == null)
                return;
            if (input.skill1.down)
                skills.primary?.ExecuteIfReady();
            if (input.skill2.down)
                skills.secondary?.ExecuteIfReady();
            if (input.skill3.down)
                skills.utility?.ExecuteIfReady();
            if (input.skill4.down)
                skills.special?.ExecuteIfReady();
        }
    }

    public class Idle : EntityState { }

    public class StunState : EntityState
    {
        public float stunDuration = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor != null)
                characterMotor.moveDirection = Vector3.zero;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= stunDuration)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}

namespace RoR2
{
    using EntityStates;

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName = "Body";
        public Type mainStateType = typeof(Idle);
        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }

        /// <summary>
        /// In this stub the machine starts straight in its main state; the game's machine enters
        /// its separate initial state type first.
        /// </summary>
        private void Awake() => SetState(CreateMain());

        private EntityState CreateMain() => (EntityState)Activator.CreateInstance(mainStateType);

        public void SetNextState(EntityState newNextState) => nextState = newNextState;
        public void SetNextStateToMain() => nextState = CreateMain();

        /// <summary>A state already queued is the one an interruption would replace.</summary>
        public bool CanInterruptState(InterruptPriority priority) =>
            (nextState ?? state).GetMinimumInterruptPriority() <= priority;

        public bool SetInterruptState(EntityState newNextState, InterruptPriority priority)
        {
            if (!CanInterruptState(priority))
                return false;
            SetNextState(newNextState);
            return true;
        }

        /// <summary>The old state exits before the new one enters; if its exit switched the machine to yet another state,
        /// the new one does not enter.</summary>
        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            EntityState old = state;
            state = newState;
            old?.OnExit();
            if (!(newState is Idle) && !(newState is GenericCharacterMain))
                Debug.Log($"state {gameObject.name} {customName}: {newState}");
            if (state == newState)
                newState.OnEnter();
        }

        private void FixedUpdate()
        {
            if (nextState != null)
                SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update() => state?.Update();

        private void OnDestroy()
        {
            EntityState old = state;
            state = null;
            old?.OnExit();
        }

        public static EntityStateMachine FindByCustomName(GameObject owner, string name) =>
            Array.Find(owner.GetComponents<EntityStateMachine>(), m => m.customName == name);
    }
}
