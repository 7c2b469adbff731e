// Helper framework stand-in (NS_KingModUtilities): the model swap, where a charge effect sits, and the base of the
// skill states with the helpers every skill uses. Written from the mod's calls and comments.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;

namespace NS_KingModUtilities
{
    /// <summary>Registers a character's models, shows one at a time and gives the active one's Animator.</summary>
    public abstract class CharacterModelSwapBase : MonoBehaviour
    {
        protected int m_skinCount = 1;
        private readonly List<(Transform model, int skinCount)> m_models = new List<(Transform, int)>();
        private int m_activeModelIndex = -1;
        private Vector3 m_chestTarget;
        private bool m_hipLocked;
        private Vector3 m_hipLockOffset;

        public Transform activeModel => m_activeModelIndex >= 0 ? m_models[m_activeModelIndex].model : null;

        protected abstract GameObject GetCharacterAssetPrefab();
        public abstract Vector3 GetFlightHipRotationVector(Vector3 moveDir);
        protected abstract void ApplyChestBoneLookAt();
        protected abstract void RegisterModelDatas(Transform rootAssetModel, int skinCount);
        protected abstract Animator DetermineAnimator(Transform model);
        protected abstract void SetEyebrowMaterial(Material newMat);

        /// <summary>A body uses the model registration put under its ModelBase; a display spawns the character's asset.</summary>
        public void InitCharacterModel(CharacterModData characterData)
        {
            Transform root = GetComponent<ModelLocator>()?.modelTransform;
            if (root == null)
                root = Instantiate(GetCharacterAssetPrefab(), transform).transform;
            m_models.Clear();
            RegisterModelDatas(root, m_skinCount);
            SetActiveModel(0);
            if (GetComponent<CharacterBody>() == null)
                OnDisplayModelEnter();
        }

        protected void RegisterModelData(Transform model, int skinCount = 1)
        {
            if (model != null)
                m_models.Add((model, skinCount));
        }

        /// <summary>Shows that model, hides the others and hands its Animator to the body's direction.</summary>
        public void SetActiveModel(int index)
        {
            if (index < 0 || index >= m_models.Count || index == m_activeModelIndex)
                return;
            m_activeModelIndex = index;
            for (int i = 0; i < m_models.Count; i++)
                m_models[i].model.gameObject.SetActive(i == index);
            Animator animator = DetermineAnimator(m_models[index].model);
            CharacterDirection direction = GetComponent<CharacterDirection>();
            if (direction != null)
                direction.modelAnimator = animator;
            Debug.Log($"model {name}: {m_models[index].model.name} active");
        }

        protected virtual void OnDisplayModelEnter()
        {
            Animator animator = m_activeModelIndex >= 0 ? DetermineAnimator(m_models[m_activeModelIndex].model) : null;
            animator?.Play("Display");
        }

        public void SetLockHipPosition(bool locked, Vector3 offset)
        {
            if (locked != m_hipLocked)
                Debug.Log($"hip lock {name}: {(locked ? "on" : "off")}");
            m_hipLocked = locked;
            m_hipLockOffset = offset;
        }

        public void SetChestTargetLookAt(Vector3 target) => m_chestTarget = target;

        /// <summary>Each frame: the chest looks at its target, a locked model stays at its offset, and the model tilts
        /// with the flight direction in the air.</summary>
        private void Update()
        {
            Transform model = activeModel;
            if (model == null)
                return;
            if (m_chestTarget != Vector3.zero)
                ApplyChestBoneLookAt();
            if (m_hipLocked)
                model.localPosition = m_hipLockOffset;
            CharacterMotor motor = GetComponent<CharacterMotor>();
            Vector3 tilt = motor != null && !motor.isGrounded ? GetFlightHipRotationVector(motor.moveDirection) : Vector3.zero;
            model.localRotation = Quaternion.Euler(tilt.x, tilt.y, tilt.z);
        }
    }

    public enum EChargeEffectLocation { CenterNotAttached, CenterAttached }

    /// <summary>The base of the framework's skill states: the helpers every skill uses.</summary>
    public class CharacterModSkillState : EntityState
    {
        public bool m_canBeStunned = true;
        public bool m_allowHover;
        public float m_skillAttackSpeedCap = 1f;
        public CharacterModelSwapBase m_characterModelSwap;
        private float m_chargeMult = 1f;
        private int m_gravityDisables;

        public override void OnEnter()
        {
            base.OnEnter();
            m_characterModelSwap = gameObject.GetComponent<CharacterModelSwapBase>();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            SetStateOnHurt stunOnHurt = gameObject.GetComponent<SetStateOnHurt>();
            if (stunOnHurt != null)
                stunOnHurt.canBeStunned = m_canBeStunned;
        }

        public override void OnExit()
        {
            SetStateOnHurt stunOnHurt = gameObject.GetComponent<SetStateOnHurt>();
            if (stunOnHurt != null)
                stunOnHurt.canBeStunned = true;
            while (m_gravityDisables > 0)
                RemoveGravityDisableCounter();
            GetBonusStatHandler()?.OnStateExit(this);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;

        public NetworkHandler GetNetworkHandler() => gameObject.GetComponent<NetworkHandler>();
        public KiHandler GetKiHandler() => gameObject.GetComponent<KiHandler>();
        public TransformationHandler GetTransformationHandler() => gameObject.GetComponent<TransformationHandler>();
        public BonusStatHandler GetBonusStatHandler() => gameObject.GetComponent<BonusStatHandler>();

        public void SetChargeMult(float chargeMult) => m_chargeMult = chargeMult;
        public float GetChargeMult() => m_chargeMult;

        /// <summary>The key of the slot whose variant runs this state.</summary>
        protected bool IsSkillKeyDown()
        {
            InputBankTest input = inputBank;
            SkillLocator locator = skillLocator;
            bool Runs(GenericSkill slot) => slot != null && slot.skillDef != null && slot.skillDef.activationState == GetType();
            if (Runs(locator.primary))
                return input.skill1.down;
            if (Runs(locator.secondary))
                return input.skill2.down;
            if (Runs(locator.utility))
                return input.skill3.down;
            if (Runs(locator.special))
                return input.skill4.down;
            CharacterModSkillsHandler skills = gameObject.GetComponent<CharacterModSkillsHandler>();
            return skills != null && Runs(skills.ultimate) && skills.ultimateButton.down;
        }

        /// <summary>The clip's length in the model's controller, played faster with attack speed up to the skill's cap.</summary>
        public float GetAnimationTime(string clipName)
        {
            Animator animator = characterDirection?.modelAnimator;
            if (animator != null && animator.clipLengths.TryGetValue(clipName, out float length))
                return length / Mathf.Min(characterBody.attackSpeed, m_skillAttackSpeedCap);
            Debug.LogError($"clip {clipName} not found");
            return 0f;
        }

        public void PlaySkillAnimation(string stateName, float crossfadeDuration, int layer = 0, bool restart = false) =>
            characterDirection?.modelAnimator?.CrossFadeInFixedTime(stateName, crossfadeDuration, layer);

        public Vector3 GetAimRayDirection() => inputBank.aimDirection.normalized;

        public Vector3 GetAimRayDirectionXZ()
        {
            Vector3 direction = inputBank.aimDirection;
            direction.y = 0f;
            return direction.normalized;
        }

        public Transform GetRightHandBone() => characterDirection?.modelAnimator?.GetBoneTransform(HumanBodyBones.RightHand);
        public Transform GetLeftHandBone() => characterDirection?.modelAnimator?.GetBoneTransform(HumanBodyBones.LeftHand);
        public Vector3 GetLeftHandBonePosition() => GetLeftHandBone() != null ? GetLeftHandBone().position : Vector3.zero;

        public float GetStateDurationRatio(float duration) => duration <= 0f ? 1f : Mathf.Clamp01(fixedAge / duration);

        public void AddGravityDisableCounter()
        {
            m_gravityDisables++;
            gameObject.GetComponent<CharacterModSkillsHandler>()?.SetGravityDisabled(1);
        }

        public void RemoveGravityDisableCounter()
        {
            if (m_gravityDisables == 0)
                return;
            m_gravityDisables--;
            gameObject.GetComponent<CharacterModSkillsHandler>()?.SetGravityDisabled(-1);
        }

        public void SetCharacterCollisionEnabled(bool enabled) => characterMotor?.Motor.SetCapsuleCollisionsActivation(enabled);

        /// <summary>Moves by the input as the main state does; with hover allowed the fighter does not fall.</summary>
        public void ProcessMainStateMovement(bool faceAimDirection = false)
        {
            characterMotor.moveDirection = inputBank.moveVector;
            if (faceAimDirection)
                characterDirection.moveVector = GetAimRayDirectionXZ();
            else if (inputBank.moveVector != Vector3.zero)
                characterDirection.moveVector = inputBank.moveVector;
            if (m_allowHover && !characterMotor.isGrounded && characterMotor.velocity.y < 0f)
                characterMotor.velocity.y = 0f;
        }

        public void ResetMainStateMovement() => characterMotor.moveDirection = Vector3.zero;

        /// <summary>Hits each enemy body among the colliders once, for damageMult times the damage stat.</summary>
        public bool ColliderDamage(Collider[] colliders, float damageMult, float procCoefficient = 1f, float force = 0f, DamageType damageType = DamageType.Generic,
            Vector3 forceDirection = default, List<HurtBoxGroup> ignoreHurtBoxGroups = null)
        {
            var hit = new List<HealthComponent>();
            bool crit = RollCrit();
            foreach (Collider collider in colliders)
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>() ?? collider.GetComponentInChildren<HurtBox>();
                HealthComponent health = hurtBox?.healthComponent;
                if (health == null || !health.alive || health == healthComponent || hit.Contains(health))
                    continue;
                if (ignoreHurtBoxGroups != null && ignoreHurtBoxGroups.Contains(hurtBox.hurtBoxGroup))
                    continue;
                if (hurtBox.teamIndex == teamComponent.teamIndex && FriendlyFireManager.friendlyFireMode == FriendlyFireManager.FriendlyFireMode.Off)
                    continue;
                hit.Add(health);
                Vector3 away = hurtBox.transform.position - transform.position;
                away.y = 0f;
                GetNetworkHandler().ApplyDamageNetworked(new DamageInfo
                {
                    damage = damageStat * damageMult, crit = crit, attacker = gameObject, inflictor = gameObject, position = hurtBox.transform.position,
                    procCoefficient = procCoefficient, damageType = damageType, force = forceDirection + away.normalized * force,
                }, health.gameObject);
            }
            return hit.Count > 0;
        }

        public static void ScaleFxViaParticleEffectScaler(GameObject fx, float scale)
        {
            if (fx == null)
                return;
            (fx.GetComponent<ParticleEffectScaler>() ?? fx.AddComponent<ParticleEffectScaler>()).SetScale(scale);
        }
    }
}
