// Helper framework stand-in (NS_KingModUtilities): the loaded forms, a body's transformation handler, the cutscene
// camera and the cutscene state. Written from the mod's calls and comments.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;

namespace NS_KingModUtilities
{
    public enum ETransformationType { Regular, Kaioken }

    public class TransformationState
    {
        public string displayName;
        public ETransformationType type = ETransformationType.Regular;
        public override string ToString() => displayName;
    }

    public class MainTransformationState : TransformationState
    {
        public class RuntimeData
        {
            public bool HasBeenUsed;
        }

        public RuntimeData RuntimeValues = new RuntimeData();
        public GameObject startAura;

        /// <summary>The ID the character's transformation data maps to an ultimate: the form's class name.</summary>
        public string TransformationSkillID => GetType().Name;
        public GameObject GetStartAura() => startAura;

        internal MainTransformationState CreateRuntimeCopy()
        {
            var copy = (MainTransformationState)MemberwiseClone();
            copy.RuntimeValues = new RuntimeData();
            return copy;
        }
    }

    public class TBaseForm : MainTransformationState { }
    public class TSuperSaiyanAType : MainTransformationState { }
    public class TSuperSaiyanCType : MainTransformationState { }
    public class TLegendarySuperSaiyan : MainTransformationState { }
    public class TLegendarySuperSaiyan3 : MainTransformationState { }
    public class TKaiokenNone : MainTransformationState { }

    /// <summary>The forms the framework loads, by display name; a character's defaults are chosen when its body starts.</summary>
    public static class TransformationBank
    {
        private static readonly List<MainTransformationState> s_loaded = new List<MainTransformationState>();
        private static readonly List<int> s_chosen = new List<int>();

        public static event Action<string> SetupDefaultRuntimeTransformationIndexes_Delegate;

        public static IReadOnlyList<MainTransformationState> loaded => s_loaded;

        internal static void LoadTransformations()
        {
            if (s_loaded.Count > 0)
                return;
            void Load(MainTransformationState form, string displayName, ETransformationType type = ETransformationType.Regular)
            {
                form.displayName = displayName;
                form.type = type;
                form.startAura = GameObject.CreatePrefab(form.GetType().Name + "StartAura");
                s_loaded.Add(form);
            }
            Load(new TBaseForm(), "Base Form");
            Load(new TSuperSaiyanAType(), "Super Saiyan A Type");
            Load(new TSuperSaiyanCType(), "Super Saiyan C Type");
            Load(new TLegendarySuperSaiyan(), "Legendary Super Saiyan");
            Load(new TLegendarySuperSaiyan3(), "Legendary Super Saiyan 3");
            Load(new TKaiokenNone(), "Kaioken None", ETransformationType.Kaioken);
        }

        public static int FindLoadedTransformationIndex(string displayName) => s_loaded.FindIndex(s => s.displayName == displayName);

        public static void AddChosenRuntimeTransformationIndex_Unsorted(int index)
        {
            if (index >= 0 && !s_chosen.Contains(index))
                s_chosen.Add(index);
        }

        /// <summary>The forms the character's listeners choose, as runtime copies of the loaded ones.</summary>
        internal static List<MainTransformationState> SetupDefaultRuntimeTransformations(string characterName)
        {
            s_chosen.Clear();
            SetupDefaultRuntimeTransformationIndexes_Delegate?.Invoke(characterName);
            return s_chosen.Select(i => s_loaded[i].CreateRuntimeCopy()).ToList();
        }
    }

    /// <summary>A body's forms: which may be taken, the cutscene or instant change, and what a form brings.</summary>
    public class TransformationHandler : CharacterModComponent
    {
        private List<MainTransformationState> m_runtime = new List<MainTransformationState>();
        private readonly Dictionary<ETransformationType, MainTransformationState> m_current = new Dictionary<ETransformationType, MainTransformationState>();
        private CharacterModData m_data;

        public override void Init()
        {
            string characterName = CharacterModDataManager.FindByBodyPrefabName(GetCharacterBody().master.bodyPrefab.name)?.CharacterName;
            m_data = characterName != null ? CharacterModDataManager.GetCharacterNameData(characterName) : null;
            m_runtime = TransformationBank.SetupDefaultRuntimeTransformations(characterName);
            foreach (MainTransformationState form in m_runtime.Where(s => s is TBaseForm || s is TKaiokenNone))
                m_current[form.type] = form;
            SetUltimateFor(GetCurrentTransformationState() as MainTransformationState);
            base.Init();
        }

        public NetworkHandler GetNetworkHandler() => GetComponent<NetworkHandler>();
        public CharacterMotor GetCharacterMotor() => GetComponent<CharacterMotor>();
        public KiHandler GetKiHandler() => GetComponent<KiHandler>();
        public EntityStateMachine GetEntityStateMachine() => EntityStateMachine.FindByCustomName(gameObject, "Body");

        public string DescribeValidForms() =>
            m_data == null ? "none" : string.Join(", ", m_data.ValidMainTransformationsIndexes.Select(i => TransformationBank.loaded[i].displayName));

        public TransformationState GetCurrentTransformationState(ETransformationType type = ETransformationType.Regular) =>
            m_current.TryGetValue(type, out MainTransformationState form) ? form : null;

        /// <summary>The player's transform key for the form of that loaded index.</summary>
        public bool RequestTransformation(int loadedIndex)
        {
            if (loadedIndex < 0)
                return false;
            string displayName = TransformationBank.loaded[loadedIndex].displayName;
            MainTransformationState form = m_runtime.FirstOrDefault(s => s.displayName == displayName)
                ?? TransformationBank.loaded[loadedIndex].CreateRuntimeCopy();
            if (!m_runtime.Contains(form))
                m_runtime.Add(form);
            if (!IsMainTransformationAvailable(form))
            {
                Debug.Log($"transformation refused {name}: {displayName}");
                return false;
            }
            OnStartTransforming(form);
            if (CanPerformInstantTransformation(form))
                ApplyTransformation(m_runtime.IndexOf(form));
            else
                TriggerCutsceneTransformation(form, m_runtime.IndexOf(form));
            return true;
        }

        public virtual void OnStartTransforming(TransformationState tState) { }

        /// <summary>A valid main form of the character that is not the current one.</summary>
        public virtual bool IsMainTransformationAvailable(MainTransformationState mTState, bool includeHidden = true)
        {
            int loadedIndex = TransformationBank.FindLoadedTransformationIndex(mTState.displayName);
            return m_data != null && m_data.ValidMainTransformationsIndexes.Contains(loadedIndex)
                && GetCurrentTransformationState(mTState.type)?.displayName != mTState.displayName;
        }

        protected virtual bool CanPerformInstantTransformation(MainTransformationState mTState) => mTState.RuntimeValues.HasBeenUsed;

        protected virtual void TriggerCutsceneTransformation(MainTransformationState mTState, int nextETransformationStateIdx) =>
            DoCutsceneGenericTransformation(nextETransformationStateIdx, 1.5f, 0.75f, "Transform", true);

        /// <summary>The generic cutscene: that animation, the form applied at transformationTime, the end at cutsceneTime.</summary>
        protected void DoCutsceneGenericTransformation(int transformationStateIndex, float cutsceneTime, float transformationTime, string animationState, bool forceToGround)
        {
            GetEntityStateMachine().SetState(new TransformationCutsceneState
            {
                m_transformationStateIndex = transformationStateIndex, cutsceneTime = cutsceneTime, m_transformationTime = transformationTime,
                AnimationStateToPlay = animationState, forceToGround = forceToGround,
            });
        }

        /// <summary>The form becomes current: its model, its ultimate, and on first use OnTransformedFirstTime.</summary>
        public void ApplyTransformation(int runtimeIndex)
        {
            MainTransformationState form = m_runtime[runtimeIndex];
            m_current[form.type] = form;
            Debug.Log($"transformed {name}: {form.displayName}");
            bool legendary = form is TLegendarySuperSaiyan || form is TLegendarySuperSaiyan3;
            GetComponent<CharacterModelSwapBase>()?.SetActiveModel(legendary ? 1 : 0);
            SetUltimateFor(form);
            if (!form.RuntimeValues.HasBeenUsed)
            {
                OnTransformedFirstTime(form);
                form.RuntimeValues.HasBeenUsed = true;
            }
        }

        /// <summary>The ultimate slot gets the variant the character's transformation data names for the form ("None" leaves it empty).</summary>
        private void SetUltimateFor(MainTransformationState form)
        {
            CharacterModSkillsHandler skills = GetComponent<CharacterModSkillsHandler>();
            CharacterTransformationData data = GetComponent<CharacterTransformationData>();
            if (form == null || skills?.ultimate == null || data == null)
                return;
            RoR2.Skills.SkillDef ultimate = skills.ultimate.skillFamily.FindSkillDef(data.GetTransformationSkillName(form.TransformationSkillID));
            skills.ultimate.SetBaseSkill(ultimate);
            Debug.Log($"ultimate {name}: {ultimate?.skillName ?? "none"}");
        }

        protected virtual void OnTransformedFirstTime(MainTransformationState mTState) => Debug.Log($"first transformation {name}: {mTState.displayName}");

        /// <summary>An aura effect on the body for the duration.</summary>
        public void CreateStartAura(GameObject aura, float duration)
        {
            GameObject fx = MainPlugin.SpawnFX(aura, transform.position, Quaternion.identity, duration);
            fx?.transform.SetParent(transform);
        }
    }

    /// <summary>A plain camera stand-in: the offset of the camera from the body, printed when it changes.</summary>
    public static class CutsceneCamera
    {
        public static readonly Vector3 defaultOffset = new Vector3(0f, 2f, -10f);
        public static Vector3 offset { get; private set; } = defaultOffset;

        public static void Set(Vector3 newOffset)
        {
            if ((newOffset - offset).magnitude < 0.5f)
                return;
            offset = newOffset;
            Debug.Log($"camera offset {offset}");
        }

        public static void Reset()
        {
            offset = defaultOffset;
            Debug.Log($"camera offset {offset}");
        }
    }

    /// <summary>Plays the transformation animation, applies the form at m_transformationTime and returns to main at cutsceneTime.</summary>
    public class TransformationCutsceneState : CharacterModSkillState
    {
        public float m_transformationTime = 1f;
        public int m_transformationStateIndex;
        public bool m_shakeCamera = true;
        public float cutsceneTime = 1.5f;
        public bool forceToGround = true;
        public bool instantZoomCam;
        public bool lerpingZoomCam;
        public string AnimationStateToPlay;
        public int AnimationStateToPlayLayer;
        public bool m_invulnerableForMainTransformation = true;
        private bool m_transformed;
        private static bool s_hooked;

        public override void OnEnter()
        {
            base.OnEnter();
            m_canBeStunned = false;
            PlaySkillAnimation(AnimationStateToPlay, 0.1f, AnimationStateToPlayLayer);
            if (m_shakeCamera)
                MainPlugin.CreateCameraShake(transform.position, m_transformationTime, 100f, 0.5f, 90f, 0f);
            // One damage hook serves every cutscene state, so it is added by the first to start.
            if (!s_hooked)
            {
                s_hooked = true;
                On.RoR2.HealthComponent.TakeDamage += (orig, self, damageInfo) =>
                {
                    EntityStateMachine bodyMachine = EntityStateMachine.FindByCustomName(self.gameObject, "Body");
                    if (bodyMachine?.state is TransformationCutsceneState cutscene && cutscene.m_invulnerableForMainTransformation)
                        damageInfo.rejected = true;
                    orig(self, damageInfo);
                };
            }
        }

        public override void Update()
        {
            base.Update();
            if (forceToGround)
                characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
            else
                characterMotor.velocity = Vector3.zero;
            if (!m_transformed && fixedAge >= m_transformationTime)
            {
                m_transformed = true;
                GetTransformationHandler().ApplyTransformation(m_transformationStateIndex);
                OnTransformed();
            }
            if (fixedAge >= cutsceneTime)
                outer.SetNextStateToMain();
        }

        protected virtual void OnTransformed() { }

        public void AddCameraPositionOverride(Vector3 position, string key) => CutsceneCamera.Set(position);

        public Vector3 GetCalculatedOriginalCameraPosition(out bool found)
        {
            found = true;
            return CutsceneCamera.defaultOffset;
        }

        public void ResetCameraPosition() => CutsceneCamera.Reset();

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}
